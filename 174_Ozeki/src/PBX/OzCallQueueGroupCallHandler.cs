/*
 * Runs one caller's stay in a call queue. When the incoming call rings, a stream player plays the
 * intro prompt; once the intro finishes, a strategy from the factory rings the members. Each cycle
 * that fails is followed by a five-second pause and a new strategy. A separate timer caps the
 * whole wait: when it fires it records the timeout and has the player speak a goodbye, whose
 * completion ends the handler. Every ending goes through Dispose, which runs once and reports the
 * recorded result; the timer and call callbacks share one lock.
 */
using System;
using System.Threading;
using System.Timers;
using Ozeki.Media;
using Ozeki.VoIP;
using Timer = System.Timers.Timer;

namespace Ozeki.PBX
{
    class OzCallQueueGroupCallHandler:OzAbstractGroupCallHandler
    {
        /// <summary>
        /// 0 while active and 1 once Dispose has run; it is an int so that Interlocked.Exchange can
        /// set it atomically.
        /// </summary>
        private int isDisposed;

        private readonly object sync;
        private readonly OzConf_C_PbxExtension_CallQueue config;

        /// <summary>
        /// The outcome that Dispose reports; it keeps its default value until one of the ending
        /// paths sets it.
        /// </summary>
        private OzGroupQueueResult groupQueueResult;

        private bool maximumWaitTimeEarned => groupQueueResult == OzGroupQueueResult.MaximumQueueWaitTimeEarned;

        private OzCallQueueStreamPlayer callQueueStreamPlayer;

        
        private readonly Timer maximumWaitingTimer;
        private readonly Timer delayBetweenCyclesTimer;

        public OzCallQueueGroupCallHandler(IPBXCall pbxCall, IExtension ownerExtension, OzLogSource logger, OzConf_C_PbxExtension_CallQueue config) : base(
            pbxCall, ownerExtension, logger)
        {
            this.config = config;
            sync = new object();

            // 5000 ms, so five seconds pass between ringing cycles.
            delayBetweenCyclesTimer = new Timer(5000);
            delayBetweenCyclesTimer.Elapsed += delayTimer_Elapsed;

            // The setting is in seconds: the default 60 gives 60000 ms. The timer restarts itself
            // after each tick, and the guard in its handler ignores every tick after the first.
            maximumWaitingTimer = new Timer(config.MaximumQueueWaitTime*1000);
            maximumWaitingTimer.Elapsed += EndCallQueueByMaximumWaitTimer_Elapsed;
            maximumWaitingTimer.Start();

            IncomingCall.CallStateChanged += IncomingCall_CallStateChanged;
        }

        private void IncomingCall_CallStateChanged(object sender, CallStateChangedArgs e)
        {
            if (CallStateEx.IsRinging(e.State))
            {
                callQueueStreamPlayer = new OzCallQueueStreamPlayer(IncomingCall, config);
                callQueueStreamPlayer.IntroPlayInFinished += callQueueStreamPlayer_IntroPlayInFinished;
                callQueueStreamPlayer.GoodBySpeechCompleted += callQueueStreamPlayer_GoodBySpeechCompleted;
                callQueueStreamPlayer.TryPlayIntroPrompt();
            }
            // A caller who leaves before any ringing cycle began (the stream player releases itself
            // then) is reported here, as no cycle will report it.
            else if (CallStateEx.IsCallEnded(e.State) && RingingStrategy == null)
            {
                lock (sync)
                {
                    // If the timeout has already fired, that path reports the result instead, so
                    // nothing is reported twice.
                    if (!maximumWaitTimeEarned)
                    {
                        EndCallQueueByCallerHungedUp();
                    }
                }
            }
        }

        private void callQueueStreamPlayer_IntroPlayInFinished(object sender, EventArgs eventArgs)
        {
            // Ringing starts only once the intro prompt has finished, so members are not rung
            // while the welcome message plays, nor once the maximum wait time has run out.
            lock (sync)
            {
                if (maximumWaitTimeEarned)
                {
                    return;
                }
                RingingStrategy = CallQueueStrategyFactory.Get(IncomingCall, OwnerExtension, config, LogSource);
                RingingStrategy.OnCompleted += RingingStrategy_Completed;
                RingingStrategy.Start();
            }
        }

        private void EndCallQueueByMaximumWaitTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The result is recorded before the goodbye speech starts, so Dispose, which runs when
            // that speech completes (or at once if the call never rang), reports the timeout.
            lock (sync)
            {
                // This lets only the first tick act, and no tick act after Dispose.
                if (isDisposed != 0 || maximumWaitTimeEarned)
                {
                    return;
                }
                // Stopping the delay timer and detaching the strategy stop a pending restart or a
                // late strategy result from overriding the timeout.
                delayBetweenCyclesTimer.Stop();
                if (RingingStrategy != null)
                {
                    RingingStrategy.OnCompleted -= RingingStrategy_Completed;
                }
                groupQueueResult = OzGroupQueueResult.MaximumQueueWaitTimeEarned;
            }
            // The player exists only once the call has rung. Without one there is no goodbye
            // speech to wait for, so the handler ends at once.
            var player = callQueueStreamPlayer;
            if (player == null)
            {
                Dispose();
                return;
            }
            player.MaximumWaitTimeEarned();
        }

        private void callQueueStreamPlayer_GoodBySpeechCompleted(object sender, EventArgs e)
        {
            Dispose();
        }

        private void Dispose()
        {
            // Only the first caller gets past this point, so the result is reported once even if
            // the timeout and a hang-up race.
            if (Interlocked.Exchange(ref isDisposed, 1)!=0)
            {
                return;
            }

            lock (sync)
            {
                // Every subscription is removed before reporting, so later timer, call or player
                // events no longer reach this object.
                maximumWaitingTimer.Elapsed -= EndCallQueueByMaximumWaitTimer_Elapsed;
                maximumWaitingTimer.Dispose();
                delayBetweenCyclesTimer.Elapsed -= delayTimer_Elapsed;
                delayBetweenCyclesTimer.Dispose();        
                IncomingCall.CallStateChanged -= IncomingCall_CallStateChanged;
                if (callQueueStreamPlayer != null)
                {
                    callQueueStreamPlayer.IntroPlayInFinished -= callQueueStreamPlayer_IntroPlayInFinished;
                    callQueueStreamPlayer.GoodBySpeechCompleted -= callQueueStreamPlayer_GoodBySpeechCompleted;
                }

                if (RingingStrategy!=null)
                {
                    RingingStrategy.OnCompleted -= RingingStrategy_Completed;
                }

                CallOnCompleted(new VoIPEventArgs<OzGroupQueueResult>(groupQueueResult));
            }     
        }

        private void RingingStrategy_Completed(object sender, VoIPEventArgs<bool> e)
        {
            lock (sync)
            {
                // A strategy that finishes after the timeout is ignored, because the goodbye path
                // ends the handler.
                if (maximumWaitTimeEarned)
                {
                    return;
                }
                if (e.Item)
                {
                    EndCallQueueByMemberAnswered();
                    return;
                }
                // No member answered and the caller is gone, so the queue ends instead of ringing
                // again.
                if (CallStateEx.IsCallEnded(IncomingCall.CallState))
                {
                    EndCallQueueByCallerHungedUp();
                    return;
                }
                // Otherwise the queue waits five seconds, and then delayTimer_Elapsed starts a new
                // cycle.
                delayBetweenCyclesTimer.Start(); // Restart call queue
            }
        }

        private void EndCallQueueByMemberAnswered()
        {
            groupQueueResult = OzGroupQueueResult.Success;
            Dispose();
        }

        private void EndCallQueueByCallerHungedUp()
        {
            groupQueueResult = OzGroupQueueResult.CallerHungUp;
            Dispose();
        }

        private void RestartCallQueue()
        {
            // Reached only from delayTimer_Elapsed under the lock, after the intro callback has
            // set the first strategy. Detaching the old strategy stops its late completion from
            // starting a second chain of cycles.
            RingingStrategy.OnCompleted -= RingingStrategy_Completed;
            RingingStrategy = null;
            RingingStrategy = CallQueueStrategyFactory.Get(IncomingCall, OwnerExtension, config, LogSource);
            RingingStrategy.OnCompleted += RingingStrategy_Completed;
            RingingStrategy.Start();
        }

        private void delayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopped first because this auto-resetting timer would otherwise fire again every
            // five seconds while the new cycle runs.
            delayBetweenCyclesTimer.Stop();
            lock (sync)
            {
                if (maximumWaitTimeEarned)
                {
                    return;
                }
                RestartCallQueue();
            }
        }
    }
}
