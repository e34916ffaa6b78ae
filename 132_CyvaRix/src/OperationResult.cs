/*
 * Serializable outcome of an operation: a success flag plus a list of error strings, starting as
 * success with no errors. Static factories build the common cases; each failure has Result false
 * and one fixed message. An implicit conversion lets code return a plain bool where a result is
 * expected. OperationResult<T> adds a Data payload and a constructor that copies the flag and
 * errors from a non-generic result, which is how a factory result is carried into the generic
 * form.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaRix
{
    [DataContract(Namespace = "http://www.ozekisms.com")]
    public class OperationResult
    {
        /// <summary>
        /// Only sets Result, so converting false gives a failure with an empty Errors list.
        /// </summary>
        public static implicit operator OperationResult(bool value)
        {
            return new OperationResult
            {
                Result = value
            };
        }

        public static OperationResult NotLoggedInResult()
        {
            return new OperationResult
            {
                Result = false,
                Errors =
                {
                    "You need to log in."
                }
            };
        }

        public static OperationResult InvalidOperationResult()
        {
            return new OperationResult
            {
                Result = false,
                Errors =
                {
                    "Invalid operation."
                }
            };
        }

        public static OperationResult TrialVersionExpiredResult()
        {
            return new OperationResult
            {
                Result = false,
                Errors =
                {
                    "Trial version expired."
                }
            };
        }

        public static OperationResult OperationSuccessfulResult()
        {
            return new OperationResult
            {
                Result = true
            };
        }

        public static OperationResult OperationFailedResult(string error)
        {
            return OperationFailedResult(new[] { error });
        }

        /// <summary>
        /// Result is false even when errors is empty, and a null sequence throws
        /// NullReferenceException in the foreach. Example: OperationFailedResult("x") wraps "x" in
        /// a one-element array and returns Errors ["x"].
        /// </summary>
        public static OperationResult OperationFailedResult(IEnumerable<string> errors)
        {
            var result = new OperationResult
            {
                Result = false,
            };

            foreach (var item in errors)
            {
                result.Errors.Add(item);
            }

            return result;
        }

        public static OperationResult InvalidLoginResult()
        {
            return new OperationResult
            {
                Result = false,
                Errors =
                {
                    "Invalid username or password."
                }
            };
        }

        public static OperationResult PermissionError()
        {
            return new OperationResult
            {
                Result = false,
                Errors =
                {
                    "you are not allowed to do that."
                }
            };
        }

        /// <summary>
        /// Defaults to true, so a result built without setting it reports success.
        /// </summary>
        [DataMember]
        public bool Result = true;

        [DataMember]
        public List<string> Errors = new List<string>();
    }

    [DataContract]
    public class OperationResult<T> : OperationResult where T : new()
    {
        /// <summary>
        /// The new() constraint lets Data start as a fresh T, so it is not null on a newly
        /// constructed result.
        /// </summary>
        [DataMember]
        public T Data = new T();

        public OperationResult()
        {
        }

        /// <summary>
        /// Data keeps its fresh T; only the flag is copied, and the errors are appended to the
        /// empty list.
        /// </summary>
        public OperationResult(OperationResult operationResult)
        {
            Result = operationResult.Result;
            Errors.AddRange(operationResult.Errors);
        }
    }
}
