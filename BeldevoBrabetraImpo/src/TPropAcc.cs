namespace Beldevo.Brabetra.Impo
{
    /// <summary>
    /// An object whose settings live in a PropBag; the template keeps its root attributes here.
    /// </summary>
    public class TPropAcc : IPropAccess
    {
        protected PropBag FBag = new PropBag();

        public PropBag Bag
        {
            get { return FBag; }
        }

        IPropBag IPropAccess.Bag
        {
            get { return FBag; }
            set { FBag = (PropBag)value; }
        }
    }
}
