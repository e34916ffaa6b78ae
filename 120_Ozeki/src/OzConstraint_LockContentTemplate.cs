/*
 * Refuses both removal and update of a content item while its IsLocked() reports true, by
 * returning false from Remove and Update; ToString supplies the refusal text.
 */
namespace Ozeki
{
    public class OzConstraint_LockContentTemplate : OzConstraint<OzContent>
    {
        public OzConstraint_LockContentTemplate() { }

        public override bool Remove(OzContent item)
        {
            return !this.IsUsingInCurrentJob(item);
        }
        public override bool Update(OzContent item)
        {
            return !this.IsUsingInCurrentJob(item);
        }

        bool IsUsingInCurrentJob(OzContent item)
        {
            return item.IsLocked();
        }

        override public string ToString()
        {
            return "Cannot delete or modify of the message template, because it is used in a dialer job, that is currently under execution.";
        }
    }
}
