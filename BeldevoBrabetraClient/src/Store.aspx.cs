/*
 * Exposes store operations as a text protocol. The act parameter selects one operation, which
 * reads its inputs from query parameters or the request body, sends a request object through
 * Request or Request<T>, and prints the result. Once act is present the reply starts with 0; on
 * any exception the buffered output is cleared and replaced by -1 and the error text. Stores and
 * store resources are printed as INI sections by the two OutPut helpers. Lists of resource IDs
 * arrive one integer per body line, read through ReadLines and ReadIntList.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Beldevo.Brabetra.JobSvc.TicketSvc;


namespace Beldevo.Brabetra.Client
{
    public class Store : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // An act that matches no branch leaves the reply as just the 0 line.
            string act = Request.Params.Get("act");
            if (act == null)
                return;

            Response.Output.WriteLine(0);
            try
            {
                if (act == "AddStore")
                    AddStore();
                else if (act == "DeleteStore")
                    DeleteStore();
                else if (act == "UpdateStore")
                    UpdateStore();
                else if (act == "ListStore")
                    GetStoreList();
                else if (act == "FindStoreByName")
                    FindStoreByName();
                else if (act == "FindStoreByID")
                    FindStoreByID();
                else if (act == "AddStoreRes")
                    this.AddStoreRes();
                else if (act == "DeleteStoreRes")
                    this.DeleteStoreRes();
                else if (act == "EmptyStoreRes")
                    this.EmptyStoreRes();
                else if (act == "ListStoreRes")
                    this.ListStoreRes();
                else if (act == "FindStoreRes")
                    this.FindStoreRes();
                else if (act == "FindJobResByID")
                    this.FindJobResByID();
                else if (act == "VerifyStore")
                    VerifyStore();
            }
            catch (ExceptionBase ex)
            {
                // Here the -1 line is written before ExceptionBase adds its own details; the
                // generic case follows it with the message.
                Response.ClearContent();
                Response.Output.WriteLine(-1);
                ex.WriteTo(Response.Output);
            }
            catch (Exception ex)
            {
                Response.ClearContent();
                Response.Output.WriteLine(-1);
                Response.Output.WriteLine(ex.Message);
            }
            Response.Flush();
        }

        /// <summary>
        /// The body is INI text whose JobID, Name, Creator and Description values describe the new
        /// store. The created store comes back as a [Store] section, and a missing or non-numeric
        /// JobID produces the -1 reply.
        /// </summary>
        void AddStore()
        {
            StreamReader reader = new StreamReader(Request.InputStream);
            INIFileAccessor ini = new INIFileAccessor(reader);

            int jobID = int.Parse(ini.GetValue("JobID"));
            string name = ini.GetValue("Name");
            string creator = ini.GetValue("Creator");
            string desc = ini.GetValue("Description");

            AddStoreReq req = new AddStoreReq();
            req.JobID = jobID;
            req.Name = name;
            req.Creator = creator;
            req.Description = desc;
            RetStoreInfo ret = req.Request<RetStoreInfo>();

            TextWriter writer = Response.Output;
            OutPutStoreInfo("Store", ret.Info, writer);
        }

        /// <summary>
        /// Success shows only as the leading 0; no data follows.
        /// </summary>
        void DeleteStore()
        {
            int storeID = int.Parse(Request.Params.Get("StoreID"));
            DeleteStoreReq req = new DeleteStoreReq();
            req.StoreID = storeID;
            req.Request();
        }

        void UpdateStore()
        {
            int storeID = int.Parse(Request.Params.Get("StoreID"));
            string desc = Request.Params.Get("Description");
            // Index is parsed as a byte, so values outside 0 to 255 throw and the reply becomes
            // -1.
            byte index = byte.Parse(Request.Params.Get("Index"));

            UpdateStoreReq req = new UpdateStoreReq();
            req.StoreID = storeID;
            req.Description = desc;
            req.Index = index;
            req.Request();
        }

        /// <summary>
        /// Prints every store of the job, one section per store named by its StoreID, for example
        /// [12].
        /// </summary>
        void GetStoreList()
        {
            int jobID = int.Parse(Request.Params.Get("JobID"));

            GetStoreListReq req = new GetStoreListReq();
            req.JobID = jobID;
            RetStoreListInfo ret = req.Request<RetStoreListInfo>();

            TextWriter writer = Response.Output;
            foreach (StoreInfo store in ret.Infos)
            {
                string section = store.StoreID.ToString();
                OutPutStoreInfo(section, store, writer);
            }
        }

        /// <summary>
        /// Writes one store as an INI section. String fields are trimmed, and CreateTime goes
        /// through DateTimeUtils.FormatTime.
        /// </summary>
        void OutPutStoreInfo(string section, StoreInfo store, TextWriter writer)
        {
            writer.WriteLine("[" + section + "]");
            writer.WriteLine("StoreID=" + store.StoreID);
            writer.WriteLine("JobID=" + store.JobID);
            writer.WriteLine("Path=" + store.Path.Trim());
            writer.WriteLine("Name=" + store.Name.Trim());
            writer.WriteLine("Creator=" + store.Creator.Trim());
            writer.WriteLine("Description=" + store.Description.Trim());
            writer.WriteLine("CreateTime=" + Common.DateTimeUtils.FormatTime(store.CreateTime));
            writer.WriteLine("Index=" + store.Index);
        }

        void FindStoreByName()
        {
            int jobID = int.Parse(Request.Params.Get("JobID"));
            string name = Request.Params.Get("Name");

            FindStoreByNameReq req = new FindStoreByNameReq();
            req.JobID = jobID;
            req.Name = name;
            RetStoreInfo ret = req.Request<RetStoreInfo>();

            // When the service returns null, only the 0 line is sent, so no match appears as a
            // bare 0.
            if (ret != null)
            {
                TextWriter writer = Response.Output;
                OutPutStoreInfo("Store", ret.Info, writer);
            }
        }
        void FindStoreByID()
        {
            int storeID = int.Parse(Request.Params.Get("StoreID"));

            FindStoreByIDReq req = new FindStoreByIDReq();
            req.StoreID = storeID;
            RetStoreInfo ret = req.Request<RetStoreInfo>();

            if (ret != null)
            {
                TextWriter writer = Response.Output;
                OutPutStoreInfo("Store", ret.Info, writer);
            }
        }



        /// <summary>
        /// Sends the resource IDs listed in the body, one integer per line, for the given job and
        /// store, without duplicates. A body of 5, 7, 5 sends [5, 7].
        /// </summary>
        void AddStoreRes()
        {
            int jobID = int.Parse(Request.Params.Get("JobID"));
            int storeID = int.Parse(Request.Params.Get("StoreID"));



            // Distinct is lazy, so the body is read and parsed only when ToArray enumerates it
            // below.
            IEnumerable<int> list = ReadIntList().Distinct();
            string storeUser = Request.Params.Get("StoredUser");



            AddStoreRes req = new AddStoreRes();
            req.JobID = jobID;
            req.StoreID = storeID;
            req.ResID = list.ToArray();
            req.StoredUser = storeUser;
            req.Request();

        }
        /// <summary>
        /// Sends the distinct integers from the body, one per line, as StoreResourceID; success
        /// shows only as the leading 0.
        /// </summary>
        void DeleteStoreRes()
        {
            IEnumerable<int> list = ReadIntList().Distinct();

            DeleteStoreRes req = new DeleteStoreRes();
            req.StoreResourceID = list.ToArray();
            req.Request();
        }

        /// <summary>
        /// Reads the whole body as ASCII on first enumeration, then yields it line by line. An
        /// empty body yields nothing, and a trailing newline adds no empty line.
        /// </summary>
        IEnumerable<string> ReadLines()
        {
            StreamReader sr = new StreamReader(Request.InputStream, ASCIIEncoding.ASCII);
            string content = sr.ReadToEnd();
            StringReader read = new StringReader(content);
            while (true)
            {
                string line = read.ReadLine();
                if (line == null)
                    break;
                yield return line;
            }
        }
        IEnumerable<int> ReadIntList()
        {
            // Each line must be a plain integer. A blank or non-numeric line throws
            // FormatException, which turns the whole reply into -1.
            return ReadLines().Select(s => int.Parse(s));
        }

        /// <summary>
        /// Prints one section per stored resource, named by its StoreResourceID.
        /// </summary>
        void ListStoreRes()
        {
            int jobID = int.Parse(Request.Params.Get("JobID"));
            int storeID = int.Parse(Request.Params.Get("StoreID"));

            ListStoreRes req = new ListStoreRes();
            req.JobID = jobID;
            req.StoreID = storeID;

            RetListStoreRes ret = req.Request<RetListStoreRes>();

            TextWriter writer = Response.Output;
            foreach (StoreResourceInfo res in ret.StoreResources)
            {
                string section = res.StoreResourceID.ToString();
                OutPutStoreResInfo(section, res, writer);
            }
        }

        void FindStoreRes()
        {
            int jobID = int.Parse(Request.Params.Get("JobID"));
            int storeID = int.Parse(Request.Params.Get("StoreID"));


            IEnumerable<int> list = ReadIntList().Distinct();


            FindStoreRes req = new FindStoreRes();
            req.JobID = jobID;
            req.StoreID = storeID;
            req.ResID = list.ToArray();
            RetFindStoreRes ret = req.Request<RetFindStoreRes>();
            // Each ID in Overwrites is printed under one [ID] section as a key equal to its own
            // value, for example 42=42.
            Response.Output.WriteLine("[ID]");
            foreach (int res in ret.Overwrites)
            {
                Response.Output.WriteLine(res.ToString() + "=" + res);
            }
        }




        /// <summary>
        /// Prints one line, resID|Type|Version|ParentID|Status, with Version in the sortable
        /// yyyy-MM-ddTHH:mm:ss form. Nothing follows the 0 when the service returns null.
        /// </summary>
        void FindJobResByID()
        {
            int jobID = int.Parse(Request.Params.Get("JobID"));
            int resID = int.Parse(Request.Params.Get("ResID"));

            FindJobResByID req = new FindJobResByID();
            req.JobID = jobID;
            req.ResID = resID;
            RetFindJobResByID ret = req.Request<RetFindJobResByID>();

            if (ret != null)
            {
                TextWriter writer = Response.Output;

                writer.WriteLine(string.Format("{0}|{1}|{2}|{3}|{4}", resID, ret.Type, ret.Version.ToString("s"), ret.ParentID, ret.Status));
            }
        }

        /// <summary>
        /// Sends EmptyStoreRes for the given job and store; success shows only as the leading 0.
        /// </summary>
        void EmptyStoreRes()
        {
            int jobID = int.Parse(Request.Params.Get("JobID"));
            int storeID = int.Parse(Request.Params.Get("StoreID"));

            EmptyStoreRes req = new EmptyStoreRes();
            req.StoreID = storeID;
            req.JobID = jobID;
            req.Request();
        }

        /// <summary>
        /// Prints the service's VerifyResult on the line after the 0.
        /// </summary>
        void VerifyStore()
        {
            int jobID = int.Parse(Request.Params.Get("JobID"));
            int storeID = int.Parse(Request.Params.Get("StoreID"));

            VerifyStoreReq req = new VerifyStoreReq();
            req.StoreID = storeID;
            RetVerifyStore ret = req.Request<RetVerifyStore>();
            Response.Output.WriteLine(ret.VerifyResult);
        }




        /// <summary>
        /// Writes one stored resource as an INI section whose ID key holds StoreResourceID. String
        /// fields are trimmed, times go through FormatTime, and Version uses the sortable s format.
        /// </summary>
        void OutPutStoreResInfo(string section, StoreResourceInfo store, TextWriter writer)
        {
            writer.WriteLine("[" + section + "]");
            writer.WriteLine("ID=" + store.StoreResourceID);
            writer.WriteLine("StoreID=" + store.StoreID);
            writer.WriteLine("JobID=" + store.JobID);
            writer.WriteLine("ResID=" + store.ResID);
            writer.WriteLine("FileName=" + store.FileName.Trim());
            writer.WriteLine("FilePath=" + store.FilePath.Trim());
            writer.WriteLine("FileSize=" + store.FileSize);
            writer.WriteLine("SimplifiedName=" + store.SimplifiedName.Trim());
            writer.WriteLine("ModifiedTime=" + Common.DateTimeUtils.FormatTime(store.ModifiedTime));

            writer.WriteLine("Width=" + store.Width);
            writer.WriteLine("Height=" + store.Height);

            writer.WriteLine("StoredUser=" + store.StoredUser.Trim());
            writer.WriteLine("StoredTime=" + Common.DateTimeUtils.FormatTime(store.StoredTime));
            writer.WriteLine("StoredCount=" + store.StoredCount);
            writer.WriteLine("Type=" + store.Type);
            writer.WriteLine("Status=" + store.Status);
            writer.WriteLine("Version=" + store.Version.ToString("s"));
            writer.WriteLine("ParentID=" + store.ParentID);
        }
    }
}
