/*
 * Pairs the page-number mapping list with PDF resource records; neither list is created here.
 */
using System.Collections.Generic;
using System.Web;


namespace Beldevo.Brabetra.Client
{
    public class IniStruct
    {

        public List<string> m_NumberInfoList; //加页码所对应的实际订单页码
        public List<PDFInfoInResDB> m_PDFInfoList;
    }
}
