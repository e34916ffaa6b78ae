/*
 * Describes one camera protocol endpoint: its protocol name, whether it is enabled, and its port
 * numbers. == and != compare these three values rather than references.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki.Camera
{
    [DataContract(Name = "CameraPort", Namespace = "Ozeki.Camera")]
    public class CameraPort : ICameraPort
    {
        [DataMember]
        public bool Enabled { get; private set; }
        [DataMember]
        public CameraProtocolType Name { get; private set; }
        [DataMember]
        public int[] Port { get; private set; }

        public CameraPort()
        {
        }

        public CameraPort(CameraProtocolType name, bool supported, int[] port = null)
        {
            Name = name;
            Enabled = supported;
            // A null port becomes a one-element array holding 0, so ToString can read Port[0];
            // callers must not pass an empty array, or ToString throws.
            Port = port ?? new int[1];
        }

        public override string ToString()
        {
            return string.Format("{0} - {1}", Name, Port[0]);
        }

        public static bool operator ==(CameraPort a, CameraPort b)
        {
            // ReferenceEquals covers both the same instance and both null; the 'is null' checks
            // avoid recursing into this operator.
            if (ReferenceEquals(a, b))
                return true;

            if (a is null || b is null)
                return false;

            return
            a.Enabled == b.Enabled &&
            a.Name == b.Name &&
            ArraysEqual(a.Port, b.Port);
        }

        public static bool operator !=(CameraPort a, CameraPort b) => !(a == b);

        private static bool ArraysEqual<T>(T[] a, T[] b)
        {
            // Array == compares references only; the loop then compares element by element, so
            // {554} equals a separate {554}, while {554} and {554, 80} differ at the length check.
            if (a == b) return true;
            if (a is null || b is null) return false;
            if (a.Length != b.Length) return false;

            var comparer = EqualityComparer<T>.Default;

            for (int i = 0; i < a.Length; i++)
            {
                if (!comparer.Equals(a[i], b[i]))
                    return false;
            }

            return true;
        }
    }
}
