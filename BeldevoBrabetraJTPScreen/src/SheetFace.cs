/*
 * Plain data holder for one sheet side: face and side names, the index of the opposite side, a
 * bounding box, its pages and its spot list. As document data it reports itself as never invalid
 * or outdated and uses the instance itself as its stamp, and Destroy releases nothing.
 */
using System;
using Beldevo.Ghost;
using Beldevo.Workflow.Document;

namespace Beldevo.Brabetra.JTP.Screen
{
    [Serializable]
    public class SheetFace : ISheetFace, IDocData
    {
        #region IProp 成员

        public Type DataType
        {
            get { return typeof(ISheetFace); }
        }

        #endregion

        #region IDisposable 成员

        public void Destroy()
        {
        }

        #endregion

        #region IDocData 成员

        public bool Invalid
        {
            get { return false; }
        }

        public bool Outdated
        {
            get { return false; }
        }

        /// <summary>
        /// The instance is its own stamp, so two stamps compare equal only for the same SheetFace
        /// object.
        /// </summary>
        public object Stamp
        {
            get { return this; }
        }

        #endregion
        
        #region SheetFace 成员

        public string FaceName
        {
            get;
            set;
        }
        public string SideName
        {
            get;
            set;
        }
        /// <summary>
        /// Stays -1 until an opposite side index is assigned.
        /// </summary>
        int _opposite = -1;

        public int OppositeSide
        {
            get { return _opposite; }
            set { _opposite = value; }
        }

        public float[] BBox
        {
            get;
            set;
        }

        public SheetPage[] Pages
        {
            get;
            set;
        }

        public SpotItem[] SpotList
        {
            get;
            set;
        }

        #endregion
    }
}
