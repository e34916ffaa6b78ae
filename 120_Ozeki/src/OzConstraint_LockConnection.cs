namespace Ozeki
{
    /// <summary>
    ///     This class implements the integrity rule forbidding to modify a connection while being used.
    /// </summary>
    public class OzConstraint_LockConnection : OzConstraint<OzC>
    {
        ///<inheritdoc/>
        public override bool Remove(OzC item) { return !IsLocked(item); }

        ///<inheritdoc/>
        public override bool Update(OzC item) { return !IsLocked(item); }

        /// <summary>
        ///     Tells us if the connection is locked and therefore cannot be modified
        /// </summary>
        /// <param name="item">connection that we need to know about </param>
        protected virtual bool IsLocked(OzC item) { return item.IsLocked(); }

        /// <summary>
        ///     Get the current state in a string format.
        /// </summary>
        /// <returns>Current state of the constraint, represented in a string</returns>
        public override string ToString()
        {
            // This text is the message shown when Remove or Update is refused because IsLocked
            // returned true.
            return
                "Cannot delete or modify this connection, because it is currently being used. Try to disconnect it first.";
        }
    }
}
