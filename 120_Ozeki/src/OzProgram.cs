/*
 * Static startup state in which a profile supplies the kernel and a replaceable starter delegate
 * hands the arguments and kernel to ProgramInit.Main. Both starter properties fall back to
 * StartDefault on their first read. On Linux the argument list gets a "/run" switch added before
 * Main is called.
 */
using System;
using System.Linq;

namespace Ozeki
{
    public static class OzProgram
    {
        public static OzConf_KernelBase Config;

        public static ZaltaVel Kernel;

        public static OzLogSource LogSource;

        public static OzAppProfile ApplicationProfile;

        private static OzProgramStarter _start;

        private static OzProgramStarter _startAsSingleInstance;

        public static OzProgramStarter Start
        {
            get
            {
                // The null-coalescing assignment stores StartDefault on the first read, so a value
                // set earlier is kept.
                return _start ??= StartDefault;
            }
            set
            {
                _start = value;
            }
        }

        public static OzProgramStarter StartAsSingleInstance
        {
            get
            {
                return _startAsSingleInstance ??= StartDefault;
            }
            set
            {
                _startAsSingleInstance = value;
            }
        }

        public static void StartDefault(string[] args)
        {
            ProgramInit.Instance.WriteEventLog("OzProgram Start");
            // ApplicationProfile must be assigned before this runs, and its Kernel is copied into
            // the static field.
            Kernel = ApplicationProfile.Kernel;
            addRunParameterForLinux(ref args);
            ProgramInit.Instance.Main(args, Kernel);
        }

        /// <summary>
        /// On Linux this appends "/run" when it is absent, so ["debug"] becomes ["debug", "/run"];
        /// because args is passed by ref, the caller sees the new array.
        /// </summary>
        private static void addRunParameterForLinux(ref string[] args)
        {
            if (OzDeviceDescriptionHelper.Instance.OsType != OsType.Linux)
            {
                return;
            }

            if (args.Contains("/run"))
            {
                return;
            }

            string[] newargs = new string[args.Length + 1];
            args.CopyTo(newargs, 0);
            newargs[args.Length] = "/run";

            args = newargs;
        }
    }
}
