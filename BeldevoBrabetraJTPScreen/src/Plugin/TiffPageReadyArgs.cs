/*
 * Event data for a finished TIFF page published as a document item; Page casts that item's data to
 * ITiffPage on every read.
 */
using System;
using Beldevo.Workflow.Document;

namespace Beldevo.Brabetra.JTP.Screen.Plugin
{
    [Serializable]
    public class TiffPageReadyArgs : EventArgs
    {
        /// <summary>
        /// 已经完成的文件
        /// </summary>
        public IDocItem Item { get; set; }

        /// <summary>
        /// 已经完成的文件
        /// </summary>
        public ITiffPage Page { get { return (ITiffPage)Item.ItemData; } }
    }
}
