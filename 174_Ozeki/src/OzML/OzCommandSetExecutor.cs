/*
 * Runs a command list in order through RunNext's loop. Commands of the OzApi_Command_Abstract base
 * wait for their OnCompleted before the next one starts; others count as done when Start returns.
 * A non-Ok Start result goes to OnError, and the loop moves on. The index, running command,
 * finished flag and the starting flags are shared with the completion handler and Cancel, and are
 * read and written under _sync.
 */
using System;
using System.Collections.Generic;
using Ozeki.OzML.Commands;

namespace Ozeki.OzML
{
    /// <summary>
    /// Runs a list of OzML commands one after the other in one context. A command that works on
    /// (Speak, Play, UserInput ...) is waited for until it reports completion; a command that
    /// fails to start reports the error and the next one runs. The set completes after its last
    /// command, when it is cancelled, or when a command terminates the context (Exit, Hangup ...).
    /// </summary>
    public class OzCommandSetExecutor
    {
        private readonly List<OzApi_Command> _commands;
        private readonly OzApi_Context _context;
        private readonly object _sync = new object();
        /// <summary>
        /// Starts at -1 so that RunNext's first increment selects element 0.
        /// </summary>
        private int _index = -1;
        private OzApi_Command _running;
        /// <summary>
        /// Whoever sets this under the lock raises the set's OnCompleted, so it is raised at most
        /// once, from either Cancel or RunNext.
        /// </summary>
        private bool _finished;
        /// <summary>
        /// These flags cover a command that raises OnCompleted inside its own Start: the handler
        /// records the completion here instead of re-entering RunNext, and the running loop goes
        /// on.
        /// </summary>
        private OzApi_Command _starting;
        private bool _completedWhileStarting;
        private bool _backPressed;

        public event EventHandler<CommandResultEventArgs> OnCompleted;
        public event EventHandler<CommandResultEventArgs> OnError;
        public event EventHandler<NotificationEventArgs> OnNotification;

        public OzCommandSetExecutor(List<OzApi_Command> commands, OzApi_Context context)
        {
            _commands = commands ?? new List<OzApi_Command>();
            _context = context;
        }

        public void Start()
        {
            RunNext(false);
        }

        public OzApi_Command GetRunningCommand()
        {
            lock (_sync)
            {
                return _running;
            }
        }

        public void Cancel()
        {
            OzApi_Command running;
            lock (_sync)
            {
                // A set that has already finished returns here without raising OnCompleted a
                // second time.
                if (_finished)
                {
                    return;
                }
                _finished = true;
                running = _running;
                _running = null;
            }
            if (running != null)
            {
                // Detaching before Cancel keeps the events raised by the cancelled command from
                // reaching this executor's listeners.
                Detach(running);
                running.Cancel();
            }
            OnCompleted?.Invoke(this, new CommandResultEventArgs(new OzApi_CommandResultStandard(OzApi_ResponseCodes.Ok)));
        }

        private void RunNext(bool backPressed)
        {
            while (true)
            {
                OzApi_Command command;
                lock (_sync)
                {
                    if (_finished)
                    {
                        return;
                    }
                    _index++;
                    // A context marked Terminated, for example by an Exit or Hangup command, ends
                    // the set before the next command starts.
                    if (_index >= _commands.Count || (_context != null && _context.Terminated))
                    {
                        _finished = true;
                        _running = null;
                        command = null;
                    }
                    else
                    {
                        command = _commands[_index];
                        _running = command;
                    }
                }
                if (command == null)
                {
                    OnCompleted?.Invoke(this, new CommandResultEventArgs(new OzApi_CommandResultStandard(OzApi_ResponseCodes.Ok), null, backPressed));
                    return;
                }

                // Commands of the OzML command base report their end through OnCompleted; other
                // API commands are done when Start returns.
                bool waits = command is OzApi_Command_Abstract;
                if (waits)
                {
                    // Subscribing before Start lets the handler see a completion raised during
                    // Start.
                    command.OnCompleted += Command_OnCompleted;
                }
                command.OnError += Command_OnError;
                command.OnNotification += Command_OnNotification;

                lock (_sync)
                {
                    _starting = command;
                    _completedWhileStarting = false;
                }
                OzApi_CommandResultStandard result;
                try
                {
                    result = command.Start(_context);
                }
                catch (Exception e)
                {
                    // An exception from Start is handled like a failed start: it becomes
                    // Unknown_error with the exception's message and is reported through OnError.
                    result = new OzApi_CommandResultStandard(OzApi_ResponseCodes.Unknown_error, e.Message);
                }
                bool completed;
                lock (_sync)
                {
                    _starting = null;
                    completed = _completedWhileStarting;
                    // For example, a Speak that completes during Start leaves completed true, so
                    // the loop detaches it and goes on with that completion's backPressed value.
                    if (completed) backPressed = _backPressed;
                }

                // A null result counts as a successful start.
                if (result != null && result.Code != (int)OzApi_ResponseCodes.Ok)
                {
                    Detach(command);
                    OnError?.Invoke(this, new CommandResultEventArgs(result));
                    continue;
                }
                if (waits && !completed)
                {
                    // Still running: its completion event goes on with the next command.
                    return;
                }
                // Reached by a command that does not wait, or one that already completed during
                // Start; the loop then takes the next command.
                Detach(command);
            }
        }

        private void Command_OnCompleted(object sender, CommandResultEventArgs e)
        {
            var command = (OzApi_Command)sender;
            // Detaching first keeps a second completion from the same command from running the set
            // on again.
            Detach(command);
            lock (_sync)
            {
                // Ignores a completion from a command that is no longer current, such as one that
                // finishes after Cancel.
                if (_running != command)
                {
                    return;
                }
                if (_starting == command)
                {
                    // Completed before Start returned: RunNext's loop goes on by itself.
                    _completedWhileStarting = true;
                    _backPressed = e.BackPressed;
                    return;
                }
                // RunNext is called after the lock is released, so _sync is not held while the
                // next command starts and event handlers run.
                _running = null;
            }
            RunNext(e.BackPressed);
        }

        private void Command_OnError(object sender, CommandResultEventArgs e)
        {
            OnError?.Invoke(this, e);
        }

        private void Command_OnNotification(object sender, NotificationEventArgs e)
        {
            OnNotification?.Invoke(this, e);
        }

        private void Detach(OzApi_Command command)
        {
            command.OnCompleted -= Command_OnCompleted;
            command.OnError -= Command_OnError;
            command.OnNotification -= Command_OnNotification;
        }
    }
}
