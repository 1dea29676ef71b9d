/*
 * A loadable template of sheets that a visitor can walk. It reads its run state through the object
 * given to SetState, which RenderEngine sets before visiting.
 */
using System;

namespace Beldevo.Brabetra.Impo
{
    public interface ITemplate
    {
        bool Load(string fileName);
        [Obsolete]
        bool Save(string fileName);
        [Obsolete]
        ISheet NewSheet();
        int SheetCount { get; }
        ISheet SheetAt(int inx);
        void SetSignatureID(int v);
        void SetSigMarkNum(int v);
        string GetSheetName();
        void Visit(IVisitTpl Visitor);
        void SetState(IRunState stat);
    }
}
