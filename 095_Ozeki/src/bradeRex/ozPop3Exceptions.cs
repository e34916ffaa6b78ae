/*
 * Defines five exception types for POP3 connect, login, missing boundary, receive and send
 * failures, all built the same way. Each keeps its own copy of the message string and overrides
 * ToString to return only that string, so the result has no type name or stack trace.
 */
using System;

namespace bradeRex 
{
    /// <summary>
    /// Only this type passes the single string to the Exception base, so its Message property holds
    /// that text; the other four keep it only in the private field.
    /// </summary>
    public class ozPop3ConnectException : Exception {
        private string m_exceptionString;

        public ozPop3ConnectException() {
            m_exceptionString = null;
        }

        public ozPop3ConnectException(string exceptionString) :
            base(exceptionString) {
            m_exceptionString = exceptionString;
        }

        /// <summary>
        /// This constructor leaves the private field null, so ToString returns null even though
        /// Message and InnerException are set.
        /// </summary>
        public ozPop3ConnectException(string exceptionString, Exception ex) :
            base(exceptionString, ex) {
        }

        public override string ToString() {
            return m_exceptionString;
        }
    }

    public class ozPop3LoginException : Exception {
        private string m_exceptionString;

        public ozPop3LoginException() {
            m_exceptionString = null;
        }

        /// <summary>
        /// The string is not passed to the base, so Message holds the default Exception text and
        /// only ToString gives back this string.
        /// </summary>
        public ozPop3LoginException(string exceptionString) {
            m_exceptionString = exceptionString;
        }

        public ozPop3LoginException(string exceptionString, Exception ex) :
            base(exceptionString, ex) {
        }

        public override string ToString() {
            return m_exceptionString;
        }
    }

    public class ozPop3MissingBoundaryException : Exception {
        private string m_exceptionString;

        public ozPop3MissingBoundaryException() {
            m_exceptionString = null;
        }

        public ozPop3MissingBoundaryException(string exceptionString) {
            m_exceptionString = exceptionString;
        }

        public ozPop3MissingBoundaryException(string exceptionString, Exception ex) :
            base(exceptionString, ex) {
        }

        public override string ToString() {
            return m_exceptionString;
        }
    }

    public class ozPop3ReceiveException : Exception {
        private string m_exceptionString;

        public ozPop3ReceiveException() {
            m_exceptionString = null;
        }

        public ozPop3ReceiveException(string exceptionString) {
            m_exceptionString = exceptionString;
        }

        public ozPop3ReceiveException(string exceptionString, Exception ex) :
            base(exceptionString, ex) {
        }

        public override string ToString() {
            return m_exceptionString;
        }
    }

    public class ozPop3SendException : Exception {
        private string m_exceptionString;

        public ozPop3SendException() {
            m_exceptionString = null;
        }

        public ozPop3SendException(string exceptionString) {
            m_exceptionString = exceptionString;
        }

        public ozPop3SendException(string exceptionString, Exception ex) :
            base(exceptionString, ex) {
        }

        public override string ToString() {
            return m_exceptionString;
        }
    }
}
