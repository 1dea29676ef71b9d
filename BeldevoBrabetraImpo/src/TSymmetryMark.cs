/*
 * Abstract mark with a symmetric transform. Ornament forwards to the inherited OrnamentSymmetry
 * and CoreMatrix to CoreSymmetry, and each constructor passes straight to the matching base
 * constructor.
 */
using System.Drawing.Drawing2D;
using Beldevo.Brabetra.Impo;
using Beldevo.Brabetra.Impo.Contract;

namespace Beldevo.Brabetra.Impo
{
    public abstract class TSymmetryMark : TMark
    {

        public TSymmetryMark(ILocalSite Sheet, PlaceObjType TypeID)
            : base(Sheet, TypeID)
        {
        }

        public TSymmetryMark(TImpose Impose, PlaceObjType TypeID)
            : base(Impose, TypeID)
        {
        }

        /// <summary>
        /// Takes only the parent site, with no type ID.
        /// </summary>
        public TSymmetryMark(ILocalSite parent)
            : base(parent)
        {
        }
        public override void Ornament(Matrix mt, ILocalSpaceRule rule)
        {
            OrnamentSymmetry(mt, rule);
        }
        #region IOrganization 成员
        public override void CoreMatrix(Matrix mt)
        {
            CoreSymmetry(mt);
        }

        #endregion
    }
}
