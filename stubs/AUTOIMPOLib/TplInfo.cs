// Stand-in for AUTOIMPOLib, the COM library that reads an imposition template (.tpl). There is
// no COM here: TplInfoClass loads the template with the imposition library's own template model
// (BeldevoBrabetraImpo's TTemplate) and counts its pages as the render engine does.
using System.Linq;
using Beldevo.Brabetra.Impo;

namespace AUTOIMPOLib
{
    public interface ITplInfo
    {
        /// <summary>Loads the template file: 1 when it loads, 0 when it does not.</summary>
        int Load(string path);

        /// <summary>The pages the template takes: its highest page slot plus one.</summary>
        int PageCount { get; }
    }

    public class TplInfoClass : ITplInfo
    {
        private TTemplate _tpl;

        public int Load(string path)
        {
            TTemplate tpl = TTemplate.Create();
            if (!tpl.Load(path))
                return 0;
            _tpl = tpl;
            return 1;
        }

        public int PageCount
        {
            get
            {
                if (_tpl == null)
                    return 0;
                var maxNo = _tpl.MaxPageNo();
                return maxNo.Count == 0 ? 0 : maxNo.Values.Max() + 1;
            }
        }
    }
}
