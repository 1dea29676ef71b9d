/*
 * Holds per-face separation file state and prepares ink-output parameters for a RIP workflow.
 * CIPStore keeps, per face index, a color-to-file map filled by Ready and a single ink file set by
 * FaceReady; Acquire hands out that ink file once and clears both entries for the face. Each list
 * is guarded by its own lock, and no method holds both locks at once. WrapCIParam runs on
 * executing items, reads ink settings from the job's JDF and attaches them to the item's step
 * parameters.
 */
using System;
using System.Collections.Generic;
using Beldevo.Ghost;
using Beldevo.Collections;
using Beldevo.Workflow.Process;
using Beldevo.Workflow.Process.RIP;
using Beldevo.Workflow.Process.RIP.Ticket;
using Beldevo.Brabetra.JTP.Screen;

namespace Beldevo.Brabetra.JTP.Screen.Plugin
{
    #region 存放分色墨稿信息

    [Serializable]
    [PersistAttribute]
    public class CIPStore : Platformed, ICIPStore
    {
        /// <summary>
        /// Indexed by face; each entry maps a color name to its separation file, and a null entry
        /// means no color has been recorded for that face.
        /// </summary>
        DefaultList<Dictionary<string, string>> _files;
        /// <summary>
        /// Indexed by face; a non-null entry is the ink file marking that face as ready.
        /// </summary>
        DefaultList<string> _ready;

        [BornSaveAttribute]
        public CIPStore()
        {
            _files = new DefaultList<Dictionary<string, string>>();
            _ready = new DefaultList<string>();
        }

        #region ICIPStore 成员

        public Dictionary<string, string> this[int faceInx]
        {
            get
            {
                Dictionary<string, string> r;
                lock (_files)
                    r = _files[faceInx];
                return r;
            }
        }

        public bool IsReady(int faceInx)
        {
            bool r;
            lock (_ready)
                r = _ready[faceInx] != null;
            return r;
        }

        [Updating]
        public void Ready(int faceInx, string color, string file)
        {
            lock (_files) 
            {
                Dictionary<string, string> f = _files[faceInx];
                // Creates the face's map lazily on the first color; a repeated color overwrites
                // the earlier file.
                if (f == null)
                {
                    f = new Dictionary<string, string>(4);
                    _files[faceInx] = f;
                }
                f[color] = file;
            }
        }

        [Updating]
        public void FaceReady(int faceInx, string inkFile)
        {
            lock (_ready)
                _ready[faceInx] = inkFile;
        }

        public string Acquire(int faceInx)
        {
            string inkFile;
            lock (_ready)
            {
                inkFile = _ready[faceInx];
                // Returns null without clearing anything when the face is not ready, so a failed
                // Acquire leaves recorded colors intact.
                if (inkFile == null) 
                    return inkFile;
                // Clearing the ready slot inside the lock lets only one caller obtain a given ink
                // file.
                _ready[faceInx] = null;
            }
            lock (_files) 
            {
                _files[faceInx] = null;
            }
            Update();
            return inkFile;
        }
       
        #endregion
    }
    #endregion

    #region RIP过滤后线程

    public class WrapCIParam : WrapInputV
    {
        public override int Ordinal
        {
            get { return -10; }
        }

        #region IInputWrapper 成员

        /// <summary>
        /// Always returns false; the only effect is attaching InkParam to the step parameters when
        /// the JDF supplies ink settings.
        /// </summary>
        public override bool Wrap(object input, IEnqueue call)
        {
            IExecItem item = input as IExecItem;
            if (item == null)
            {
                return false;
            }

            OperItem rip = (OperItem)item.Origin;
            InkParam info;

            if (JDF.TicketJDF.GetInkParam(rip.Jdf, out info))
            {
                // Ink output goes into a per-job subfolder, created here before any step writes to
                // it.
                string inkPath = System.IO.Path.Combine(info.strInkPath, rip.JobName);
                info.strInkPath = inkPath;
                System.IO.Directory.CreateDirectory(inkPath);
                var param = item.StepParam();
                param[typeof(InkParam)] = info;
            }

            return false;
        }

        #endregion
    }
    #endregion

}
