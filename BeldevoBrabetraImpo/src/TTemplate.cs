/*
 * Loads a template file into sheets, pairing each sheet with a plate, and keeps the run state that
 * supplies the current signature index. Load reads the root properties, then builds one TSheet and
 * one TPlate from each child of the first "Sheets" element. The plate takes its size and offset
 * from the sheet after that sheet loads. A default run state is used until SetState supplies
 * another one. Visiting and signature-mark numbering are passed on to every sheet.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Beldevo.Brabetra.Impo.Contract;

namespace Beldevo.Brabetra.Impo
{
    public class TTemplate : TPropAcc, ITemplate
    {
        protected List<TSheet> FSheet = new List<TSheet>();
        protected List<TPlate> FPlate = new List<TPlate>();

        /// <summary>
        /// Starts as the default state and is never null, because SetState replaces null with the
        /// default.
        /// </summary>
        private IRunState _state=null;
        private CDefRunState _defState = new CDefRunState();

        public TTemplate()
        {
            _state = _defState;
        }

        public CDefRunState DefState
        {
            get { return _defState; }
        }

        #region load_save
        /// <summary>
        /// If any sheet fails to load, this returns false at once. Sheets and plates loaded before
        /// it stay in the lists. If there is no "Sheets" element, First throws, and Load catches
        /// it.
        /// </summary>
        private bool LoadSheets(XNode root)
        {
            TPlate p;
            TSheet s;
            XElement x;
            foreach (XElement e in ((XElement)root).Descendants("Sheets").First<XElement>().Elements())
            {
                x=e;
                p = new TPlate();
                s = new TSheet(this,p);
                p.SheetInPlate = s;
                if (!s.Load(x))
                {
                    return false;
                }
                FSheet.Add(s);
                p.PlateSize = s.PlateSize();
                p.XYOffset = s.XYOffset();
                FPlate.Add(p);
            }
            return true;
        }

        public IRunState State
        {
            get
            {
                return _state;
            }
        }

        /// <summary>
        /// Returns null when no sheets are loaded. Otherwise only the first sheet decides, and the
        /// result is the negation of its FrontAndBack.
        /// </summary>
        public bool? IsContainBack()
        {
            if (FSheet.Count == 0)
            {
                return null;
            }
            return !FSheet[0].FrontAndBack;
        }

        /// <summary>
        /// Any exception, from a missing file, malformed XML or a missing "Sheets" element, is
        /// turned into a false return.
        /// </summary>
        public bool Load(string FileName)
        {
            try
            {
                XDocument doc = XDocument.Load(FileName);
                XElement root = doc.Root;
                PropXML.LoadXML(root, Bag.FProp);
                return LoadSheets(root);
            }
            catch { return false; }
        }
        #endregion

        #region accessor...
        public int SheetCount
        {
            get { return FSheet.Count; }
        }

        public ISheet SheetAt(int Inx)
        {
            return FSheet[Inx];
        }


        /// <summary>
        /// Writes only to the default state. After SetState installs another state, SignatureID
        /// reads that state and does not see this value.
        /// </summary>
        public void SetSignatureID(int v)
        {
            _defState.SignatureInx = v;
        }

        public int SignatureID()
        {
            return _state.SignatureInx;
        }
        #endregion

        /// <summary>
        /// Sets the signature number of every signature mark of the template.
        /// </summary>
        public void SetSigMarkNum(int v)
        {
            foreach (TSheet item in FSheet)
                item.SetSigMarkNum(v);
        }

        [System.Obsolete]
        public bool Save(string FileName)
        {
            throw new System.NotSupportedException();
        }

        [System.Obsolete]
        public ISheet NewSheet()
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Only the first sheet's name is returned, or null when there are no sheets.
        /// </summary>
        public string GetSheetName()
        {
            if (FSheet.Count != 0)
                return FSheet[0].SheetName;
            return null;
        }

        public void SetState(IRunState state)
        {
            if (state == null)
                state = _defState;
            this._state = state;
        }

        #region visit

        public void Visit(IVisitTpl Visitor)
        {
            foreach (TSheet item in FSheet)
            {
                item.Visit(Visitor);
            }
        } 

        #endregion

        public static TTemplate Create()
        {
            return new TTemplate();
        }
    }
}
