/*
 * Reads license data from a hardware dongle through a COM object, shows it in a read-only
 * four-column grid and writes the same grid out as fixed-width text. The constructor fills the
 * section lists, then InitializeDongle connects; on success UpdateBasicDataGridView reads every
 * dongle array into the parallel lists lstJTPName and lstJTPHas, and the SetPart methods copy the
 * matching entries into titled PART sections of the grid. Every dongle read must happen before
 * Uninitialize, and SaveDataToTXT reads the finished grid, so it runs last. The print handlers
 * hand the same grid to PrintClass.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using System.IO;
using Beldevo.Interop;
using DongleInfoCom.Interop;
using Configs;
using Microsoft.Win32;

namespace RegDongle
{
    public partial class Form1 : Form
    {
        #region MemberVariables
        /// <summary>
        /// Dongle COM object, set by LoadDongleCOM; every Get method below calls it, so they are
        /// only valid between Initialize and Uninitialize.
        /// </summary>
        private IDongleOp m_dongleOp;
        /// <summary>
        /// Result code of the last Initialize call; 0 is the only value treated as connected, and
        /// the menu handler checks it again later.
        /// </summary>
        private int nInitialSuc;
        private PrintClass printClass = new PrintClass();
        private System.Drawing.Printing.PrintDocument printDocument;


        //加密锁中已有模块的名称及其对应的状态信息
        List<string> lstJTPName = new List<string>();
        /// <summary>
        /// Parallel to lstJTPName: index i holds the status text for the name at index i, so both
        /// lists must always be appended together. Nothing in this class clears them, so each call
        /// of UpdateBasicDataGridView adds to what is already there.
        /// </summary>
        List<string> lstJTPHas = new List<string>();

        //各部分待统计的模块名称
        List<string> lstPartTwo = new List<string>();
        /// <summary>
        /// Filled once by InitialLists, then narrowed in place by the matching SetPart method to
        /// only the names also found in lstJTPName.
        /// </summary>
        List<string> lstPartThree = new List<string>();
        List<string> lstPartFour = new List<string>();
        List<string>lstPartFive = new List<string>();

        //各部分模块对应的状态信息
        List<string> lstPartTwoHas = new List<string>();
        /// <summary>
        /// After filtering, each list is parallel to its lstPart list: entry i is the status of the
        /// name at index i.
        /// </summary>
        List<string> lstPartThreeHas = new List<string>();
        List<string> lstPartFourHas = new List<string>();
        List<string> lstPartFiveHas = new List<string>();
        #endregion

        #region 构造方法和函数-初始化
        /// <summary>
        /// Order matters here: InitialLists must fill the section lists before InitializeDongle
        /// reaches the SetPart methods that filter them.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            // The designer hides the split container, so it is shown here before the sizes of its
            // panels are used.
            this.splitContainer1.Visible = true;

            //初始化时候label的显示大小和位置
            Font fontCurr = this.dataGridView1.DefaultCellStyle.Font; 
            Font fontNar = new Font(fontCurr.Name, fontCurr.Size+2);
            Graphics g = this.CreateGraphics();
            SizeF size = g.MeasureString(Resource.Title, fontNar); //测量标题文本尺寸
            // Centres the label in the top panel by halving the space left over in each direction;
            // Form1_Resize repeats the same formula.
            label1.Location = new Point((this.splitContainer1.Panel1.Width - label1.Width) / 2, (this.splitContainer1.Panel1.Height - label1.Height) / 2);
            label1.Visible = true;
            label1.Text = Resource.Title;
            label1.TextAlign = ContentAlignment.TopLeft;
            
            //grid数据表的显示
            this.dataGridView1.Visible = true;
            this.dataGridView1.RowHeadersVisible = false;

            //初始化菜单名称
            toolStripMenuItem1.Text = Resource.Menu_File;
            printPreviewToolStripMenuItem.Text = Resource.File_PrintPreview;
            exitToolStripMenuItem.Text = Resource.File_Exit;

            this.splitContainer1.Orientation = Orientation.Horizontal;
            printDocument = new System.Drawing.Printing.PrintDocument();


            // A failed connect closes the form from inside the constructor, after the message box
            // has been shown.
            InitialLists();
            InitializeDongle();
        }


        /// <summary>
        /// Connects to the dongle and, on code 0, builds the grid, releases the dongle and saves
        /// the text file. If LoadDongleCOM fails, nothing is shown and the form stays open with an
        /// empty grid.
        /// </summary>
        private void InitializeDongle()  //将硬件加密锁信息读取出来
        {
            if (this.LoadDongleCOM())
            {
                // The returned code picks the branch below; it is also kept in nInitialSuc for the
                // menu handler.
                nInitialSuc = m_dongleOp.Initialize(); //通过COM调用DongleInfo.dll
                switch (nInitialSuc)
                {
                    case 0: //0表示成功连上加密锁

                        // All dongle reads happen inside this call, which is why Uninitialize
                        // comes after it.
                        UpdateBasicDataGridView();
                        m_dongleOp.Uninitialize();
                        //将统计的信息保存为TXT
                        SaveDataToTXT();
                        // SaveDataToTXT reads cell values from the grid, so it must follow
                        // UpdateBasicDataGridView.
                        this.splitContainer1.Visible = true;
                        this.label1.Visible = true;
                        this.dataGridView1.Visible = true;
                        return;
                    // Each listed nonzero code shows Resource.ErrorCode filled with the numeric
                    // code and its matching resource message, then closes the form.
                    case 1:
                        MessageBox.Show(String.Format(Resource.ErrorCode, nInitialSuc, Resource.ERR_00000001));
                        this.Close();
                        return;
                    case 2:
                        MessageBox.Show(String.Format(Resource.ErrorCode, nInitialSuc, Resource.ERR_00000002));
                        this.Close();
                        return;
                    case 3:
                        MessageBox.Show(String.Format(Resource.ErrorCode, nInitialSuc, Resource.ERR_00000003));
                        this.Close();
                        return;
                    case 770:
                        MessageBox.Show(String.Format(Resource.ErrorCode, nInitialSuc, Resource.ERR_00000302));
                        this.Close();
                        return;
                    case 771:
                        MessageBox.Show(String.Format(Resource.ErrorCode, nInitialSuc, Resource.ERR_00000303));
                        this.Close();
                        return;
                    case 772:
                        MessageBox.Show(String.Format(Resource.ErrorCode, nInitialSuc, Resource.ERR_00000304));
                        this.Close();
                        return;
                    case 773:
                        MessageBox.Show(String.Format(Resource.ErrorCode, nInitialSuc, Resource.ERR_00000305));
                        this.Close();
                        return;
                    case 774:
                        MessageBox.Show(String.Format(Resource.ErrorCode, nInitialSuc, Resource.ERR_00000306));
                        this.Close();
                        return;
                    case 775:
                        MessageBox.Show(String.Format(Resource.ErrorCode, nInitialSuc, Resource.ERR_00000307));
                        this.Close();
                        return;
                    case 777:
                        MessageBox.Show(String.Format(Resource.ErrorCode, nInitialSuc, Resource.ERR_00000309));
                        this.Close();
                        return;
                    case 784:
                        MessageBox.Show(String.Format(Resource.ErrorCode, nInitialSuc, Resource.ERR_00000310));
                        this.Close();
                        return;
                    case 785:
                        MessageBox.Show(String.Format(Resource.ErrorCode, nInitialSuc, Resource.ERR_00000311));
                        this.Close();
                        return;
                    case 786:
                        MessageBox.Show(String.Format(Resource.ErrorCode, nInitialSuc, Resource.ERR_00000312));
                        this.Close();
                        return;
                    case 132:
                        MessageBox.Show(String.Format(Resource.ErrorCode, nInitialSuc, Resource.ERR_00000084));
                        this.Close();
                        return;
                    case 134:
                        MessageBox.Show(String.Format(Resource.ErrorCode, nInitialSuc, Resource.ERR_00000086));
                        this.Close();
                        return;
                    case 135:
                        MessageBox.Show(String.Format(Resource.ErrorCode, nInitialSuc, Resource.ERR_00000087));
                        this.Close();
                        return;
                    case 136:
                        MessageBox.Show(String.Format(Resource.ErrorCode, nInitialSuc, Resource.ERR_00000088));
                        this.Close();
                        return;
                    case 138:
                        MessageBox.Show(String.Format(Resource.ErrorCode, nInitialSuc, Resource.ERR_0000008A));
                        this.Close();
                        return;
                    case 804:
                        MessageBox.Show(String.Format(Resource.ErrorCode, nInitialSuc, Resource.ERR_00000324));
                        this.Close();
                        return;
                    // A nonzero code not listed above returns without any message and leaves the
                    // grid empty.
                    default:
                        return;					
                }
            }
        }

        /// <summary>
        /// Copies the four name arrays into lstPartTwo to lstPartFive. The order of each array sets
        /// the order of rows within its PART section, and names the dongle does not report are
        /// dropped later by the SetPart methods.
        /// </summary>
        private void InitialLists() //初始化各部分的模块名
        {
            // An empty string here only survives filtering if SetJTPHasOrNoInfo has added an empty
            // name, which happens when the flag at one of its empty ItemList slots is 1; the row
            // then shows a blank name.
            string[] TempList = {Resource.Item_NormalPDF, Resource.Item_NotPDF, Resource.Item_Normalizer,
                    Resource.Item_Replate, Resource.Item_PDFMerge,Resource.Item_PDFExport, Resource.Item_Backup, 
                    Resource.Item_Archive, Resource.Item_ColorPrinter, Resource.Item_Printer, 
                Resource.Item_PDFScreen, Resource.Item_DotExport, Resource.Item_FAM, Resource.Item_Client, 
                    Resource.Item_BookPreview, Resource.Item_Proof, Resource.Item_DMS, Resource.Item_AGFAINK,
                 Resource.Item_LowResPDF,Resource.Item_FlexoRound,Resource.Item_Dot,Resource.Item_Balance,
                 Resource.Item_KoreaFont,Resource.Item_MiracleC,Resource.Item_AutoMark,Resource.Item_EagleAMF,
		    "","","","","",
                    Resource.Item_InkConvert
                    
                };


            string[] PDFToolList = {Resource.Item_FPreflight, Resource.Item_Preflight, Resource.Item_FTrap, 
                                      Resource.Item_ZoneTrap, Resource.Item_PDFTools, Resource.Item_Clip, 
                                      Resource.Item_Modify, Resource.Item_Doubleburn, Resource.Item_SaveInk, 
                                      Resource.Item_GangingP, Resource.Item_NewImpose, Resource.Item_PDFColor, 
                                      Resource.Item_HiFi, Resource.Item_Substitute, Resource.Item_PDFCompare
                                  };


            string[] Item_ScreenList = {Resource.Item_XY, Resource.Item_DJ, Resource.Item_XJ, Resource.Item_TShape, 
                    Resource.Item_CoinShape, Resource.Item_Hexagonal, Resource.Item_Screen, Resource.Item_GenCIP,
                    Resource.Item_DotGraph,Resource.Item_ProofLoadBalance,
                    Resource.Item_ScreenLoadBalance,Resource.Item_ScreenInk
                };


            string[] Item_OtherModelList = {Resource.Item_8Tiff, Resource.Item_Tiff2PDF, Resource.Item_PostProof,
                    Resource.Item_CoatedPaperProof, Resource.Item_RemoteVerify, Resource.Item_WideColor,
                    Resource.Item_CoatedPaperProof2, Resource.Item_BarCode,Resource.Item_ProofLib,
                    Resource.Item_FZP5200,Resource.Inx,Resource.Item_PageNumber          
                };

            // The arrays are copied into the lists one by one, so later removals from the lists
            // leave the arrays unchanged.
            string[] tempList = TempList;
            string[] PartTwoList = PDFToolList;
            string[] ScreenList = Item_ScreenList;
            string[] OtherModelList = Item_OtherModelList;

            //将字符串数组转换成List，方便后面统计。
            Array.ForEach(tempList, delegate(string s)
            {
                lstPartTwo.Add(s);
            });

            Array.ForEach(PartTwoList, delegate(string s)
            {
                lstPartThree.Add(s);
            });

            Array.ForEach(ScreenList, delegate(string s)
            {
                lstPartFour.Add(s);
            });

            Array.ForEach(OtherModelList, delegate(string s)
            {
                lstPartFive.Add(s);
            });
        }


        /// <summary>
        /// Gets the dongle COM object from an exe host, reusing an object already registered under
        /// the key m_dongleOp and otherwise creating a DongleOpClass under that key. Returns true
        /// only when m_dongleOp ends up non-null.
        /// </summary>
        private bool LoadDongleCOM() //加载DongleInfo的COM组件
        {
            IComHost host = COMActivator.CreateExeHost();

            // A positive count from Exist selects reuse through Find; zero or less creates a new
            // object.
            if (host.Exist("m_dongleOp")>0)
            {
                this.m_dongleOp = (IDongleOp)host.Find("m_dongleOp");
            }
            else
            {
                this.m_dongleOp = (IDongleOp)COMActivator.HostCOM<DongleOpClass>(host, "m_dongleOp");
            }

            if (this.m_dongleOp != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps the title centred and spreads the grid columns over the bottom panel after every
        /// resize of the form.
        /// </summary>
        private void Form1_Resize(object sender, EventArgs e)
        {
            this.label1.Location = new Point((this.splitContainer1.Panel1.Width - label1.Width) / 2, (this.splitContainer1.Panel1.Height - label1.Height) / 2);

            // The automatic sizing is replaced right away by the loop, which gives all columns the
            // same width: with a 538-pixel panel each gets (538 - 20) / 4 = 129 pixels.
            this.dataGridView1.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
            for (int i = 0; i < this.dataGridView1.ColumnCount; i++)
            {
                this.dataGridView1.Columns[i].Width = (this.splitContainer1.Panel2.Width - 20) / 4;
            }
        }
        #endregion

        #region 读取信息
        /// <summary>
        /// Turns a count of seconds into a DateTime by adding it to 1970-01-01 08:00, so the result
        /// is shifted eight hours from the plain 1970 epoch. For example 86400 gives 1970-01-02
        /// 08:00.
        /// </summary>
        private DateTime GetGMTDateTime(int Value)
        {
            DateTime time = new DateTime(1970, 1, 1, 8, 0, 0);
            DateTime time2 = time.AddSeconds(Value);
            return time2;
        }


        /// <summary>
        /// Returns the dongle ID as text. An ID of 0 shows the not-found message but still returns
        /// "0".
        /// </summary>
        private string GetDongleID() //获取DongleID
        {
            int value = m_dongleOp.GetDongleID(); //得到加密锁ID
            if (value == 0)
            {
                MessageBox.Show(Resource.Dongle_NotFound);
            }
            return value.ToString();
        }

        /// <summary>
        /// Returns the expiry date as text: an empty string when the read fails, the unlimited-time
        /// text when the value is 0, otherwise a short date in the current culture.
        /// </summary>
        private string GetTime() //获取截止日期
        {
            string temp = "";
            uint value = m_dongleOp.GetDongleTime();
            // ELOCKFAIL is checked first so a failed read is never turned into a date.
            if (value == (int)ErrorCodeDef.ELOCKFAIL)
            {
                MessageBox.Show(Resource.Dongle_NotFound);
                return temp;
            }
            
            if (value == 0)
            {
                temp = Resource.Dongle_TimeNotLimited;
            }
            else
            {
                // The uint is cast to int before conversion, so values above int.MaxValue become
                // negative and land before 1970.
                DateTime GMT = GetGMTDateTime((int)value);
                temp = GMT.ToShortDateString().ToString();
            }
            return temp;
        }

        /// <summary>
        /// Reads the time left until the next verification and always returns an empty string. A
        /// value of 30 or less shows the IDS_NEXTVERIFY_LONG message with that value inserted.
        /// </summary>
        private string GetVerifyTime() //获取距离下次加密验证的日期
        {
            string temp = "";
            int value = m_dongleOp.GetNextVerifyTimeLeft();
            if (value <= 30)
            {
                string message = string.Format(Resource.IDS_NEXTVERIFY_LONG, value);
                MessageBox.Show(message);
                return temp;
            }
            if (value == 0)
            {
                MessageBox.Show(Resource.Dongle_NotFound);
            }
            return temp;
        }

        /// <summary>
        /// Joins the dongle list into one string separated by ", ", for example {5, 7, 9} becomes
        /// "5, 7, 9"; an empty array gives an empty string.
        /// </summary>
        private string GetDongleList() //获取加密锁清单ID列表
        {
            string temp = "";
            object list = m_dongleOp.GetDongleList();
            int[] value = (int[])list;
            if (value.Length > 0)
            {
                // The loop stops one short so the last ID is appended without a trailing
                // separator.
                for (int i = 0; i < value.Length - 1; i++)
                {
                    temp += value[i].ToString() + ", ";
                }
                temp += value[value.Length - 1].ToString();
            }
            return temp;
        }

        /// <summary>
        /// Joins the major and minor version filled in through the ref parameters, for example 6
        /// and 2 give "6.2".
        /// </summary>
        private string GetVersion() //获取主版本号
        {
            int M = 0;
            int min = 0;
            m_dongleOp.GetDongleVersion(ref M, ref min);
            string Temp = M.ToString();
            string Temp2 = min.ToString();
            Temp += "." + Temp2;

            return Temp;
        }


        /// <summary>
        /// Maps the language ID to its resource text; any ID other than the two handled ones yields
        /// an empty string.
        /// </summary>
        private string GetLangID() //获取语言
        {
            string temp = "";
            uint value = m_dongleOp.GetLangID();
            uint LangValue = value;
            switch (LangValue)
            {
                case (uint)LanguageIDDef.LID_CHINESE:
                    temp = Resource.Lang_Cn;
                    break;
                case (uint)LanguageIDDef.LID_ENGLISH_US:
                    temp = Resource.Lang_En;
                    break;
                default:
                    temp = "";
                    break;
            }

            return temp;
        }

        /// <summary>
        /// Maps the location ID to its resource text; an ID with no matching case yields an empty
        /// string.
        /// </summary>
        private string GetLocation() //获取国家地区
        {
            string temp = "";
            uint value = m_dongleOp.GetLocationID();
            uint locValue = value;
            switch (locValue)
            {
                case (uint)LocationIDDef.LocID_Europe:
                    temp = Resource.Loc_Europe;
                    break;
                case (uint)LocationIDDef.LocID_Sea:
                    temp = Resource.Loc_SEAsia;
                    break;
                case (uint)LocationIDDef.LocID_SAmerica:
                    temp = Resource.Loc_SAmerica;
                    break;
                case (uint)LocationIDDef.LocID_Afria:
                    temp = Resource.Loc_Africa;
                    break;
                case (uint)LocationIDDef.LocID_Oceania:
                    temp = Resource.Loc_Oceania;
                    break;
                case (uint)LocationIDDef.LocID_Other:
                    temp = Resource.Loc_Others;
                    break;
                case (uint)LocationIDDef.LocID_HKMT:
                    temp = Resource.Loc_HKMT;
                    break;
                case (uint)LocationIDDef.LocID_SKJ:
                    temp = Resource.Loc_SKJ;
                    break;
                case (uint)LocationIDDef.LocID_Chn:
                    temp = Resource.Loc_Chn;
                    break;
                case (uint)LocationIDDef.LocID_NAmerica:
                    temp = Resource.Loc_NAmerica;
                    break;
                default:
                    temp = "";
                    break;
            }
            return temp;
        }
        /// <summary>
        /// Maps the product type ID to its resource text; an ID with no matching case yields an
        /// empty string.
        /// </summary>
        private string GetProductType() //获取产品类型
        {
            string temp = "";
            uint value = m_dongleOp.GetProductType();
            uint locValue = value;
            switch (locValue)
            {
                case (uint)ProductTypeDef.ProductVer_Com:
                    temp = Resource.ProductVer_Com;
                    break;
                case (uint)ProductTypeDef.ProductVer_News:
                    temp = Resource.ProductVer_News;
                    break;
                case (uint)ProductTypeDef.ProductVer_Pub:
                    temp = Resource.ProductVer_Pub;
                    break;
                case (uint)ProductTypeDef.ProductVer_Demo_Com:
                    temp = Resource.ProductVer_Demo_Com;
                    break;
                case (uint)ProductTypeDef.ProductVer_DMS:
                    temp = Resource.ProductVer_DMS;
                    break;
                case (uint)ProductTypeDef.ProductVer_OEM:
                    temp = Resource.ProductVer_OEM;
                    break;
                case (uint)ProductTypeDef.ProductVer_Demo_News:
                    temp = Resource.ProductVer_Demo_News;
                    break;
                default:
                    temp = "";
                    break;

            }
            return temp;
        }

        /// <summary>
        /// Returns the device ID object converted with ToString.
        /// </summary>
        private string GetDeviceID() //获取DeviceID
        {
            object value=m_dongleOp.GetDeviceID();
            return value.ToString();
        }

        /// <summary>
        /// Sets up four columns used as two name and content pairs per row, which is the layout
        /// every row added later must follow.
        /// </summary>
        private void SetGridViewInfo() //设置DataGridView的属性
        {
            // Setting ColumnCount creates the columns before they are named and sized below.
            dataGridView1.ColumnCount = 4;
            dataGridView1.ColumnHeadersDefaultCellStyle.BackColor = Color.Navy;
            dataGridView1.ColumnHeadersDefaultCellStyle.ForeColor = Color.White;
            dataGridView1.ColumnHeadersDefaultCellStyle.Font = new Font(this.dataGridView1.Font, FontStyle.Bold);
            // Columns 0 and 2 share one header text and columns 1 and 3 share another, so each row
            // holds two name and content pairs side by side.
            dataGridView1.Columns[0].Name = Resource.Title_Name;
            dataGridView1.Columns[1].Name = Resource.Title_Content;
            dataGridView1.Columns[2].Name = Resource.Title_Name;
            dataGridView1.Columns[3].Name = Resource.Title_Content;
            //保证名字与内容的列按正确顺序显示
            dataGridView1.Columns[0].DisplayIndex = 0;
            dataGridView1.Columns[1].DisplayIndex = 1;
            dataGridView1.Columns[2].DisplayIndex = 2;
            dataGridView1.Columns[3].DisplayIndex = 3;
            // Each of the four columns gets a quarter of the panel width less 20 pixels, for
            // example (538 - 20) / 4 = 129.
            for (int i = 0; i < 4; i++)
            {
                // Size.Width: on Mono a SplitterPanel's Width reads 0 until the form is shown.
                dataGridView1.Columns[i].Width = (this.splitContainer1.Panel2.Size.Width - 20) / 4;
            }
        }


        /// <summary>
        /// Appends the basic license fields to the parallel name and status lists in a fixed order,
        /// starting with an empty user name, with each value read from the dongle by the matching
        /// Get method.
        /// </summary>
        private void SetCommonInfo() //获取版本类型，语言，时间，国家，加密锁ID，DeviceID，生产类型
        {
            lstJTPName.Add(Resource.Row_UserName);
            lstJTPHas.Add("");

            lstJTPName.Add(Resource.Row_ProName);
            lstJTPHas.Add(GetProductType());

            lstJTPName.Add(Resource.Row_PrimVersion);
            lstJTPHas.Add(GetVersion());

            lstJTPName.Add(Resource.Row_Deadline);
            lstJTPHas.Add(GetTime());

            lstJTPName.Add(Resource.Row_VerLang);
            lstJTPHas.Add(GetLangID());

            lstJTPName.Add(Resource.Row_Loc);
            lstJTPHas.Add(GetLocation());

            lstJTPName.Add(Resource.Row_DongleID);
            lstJTPHas.Add(GetDongleID());

            lstJTPName.Add(Resource.Row_DongleList);
            lstJTPHas.Add(GetDongleList());

            lstJTPName.Add(Resource.Row_DeviceID);
            lstJTPHas.Add(GetDeviceID());
        }

       

        
        /// <summary>
        /// Adds every module whose flag is 1 to the parallel lists with the Item_Yes text. The flag
        /// array from the dongle and ItemList are matched purely by index.
        /// </summary>
        private void SetJTPHasOrNoInfo() //获取参数为1的模块
        {
            // The COM result is cast straight to short[], so the dongle must return an array of
            // that type.
            object tempNumObj=m_dongleOp.GetDongleJTP();
            short[] tempNum=(short[])tempNumObj;

            // Entry i names the module for flag i, so reordering or removing any entry here, the
            // empty strings included, shifts every later name onto the wrong flag.
            string[] ItemList = {Resource.Item_Encrypt, Resource.Item_Decrypt, Resource.Item_ElecEncrypt,
Resource.Item_NormalPDF, Resource.Item_NotPDF, Resource.Item_FitCom, Resource.Item_FitNews, 
	Resource.Item_FlowConnect, Resource.Item_Autoimposer, 
Resource.Item_GangingS, Resource.Item_GangingP, Resource.Item_GangingNews, 
	Resource.Item_GangingWrap, Resource.Item_Replate, Resource.Item_FPreflight, 
Resource.Item_Preflight, Resource.Item_FTrap, Resource.Item_Trap, Resource.Item_PDFTools, 
	Resource.Item_Doubleburn, Resource.Item_Clip, Resource.Item_Modify, 
Resource.Item_PDFCompare, Resource.Item_Substitute, 
	Resource.Item_BookPreview, Resource.Item_Archive, Resource.Item_Backup, 
Resource.Item_GenINK, Resource.Item_GenCIP, Resource.Item_NameInk, 
Resource.Item_DotGraph, Resource.Item_Screen, Resource.Item_HiFi, 
Resource.Item_SaveInk, Resource.Item_ScriptVer, Resource.Item_ColorMode, 
Resource.Item_SepFileName, Resource.Item_ProductPlan, Resource.Item_Line, 
	Resource.Item_StuffExport, Resource.Item_PDFExport, Resource.Item_PDFMerge, 
	Resource.Item_PDF2EPS, Resource.Item_DotExport, Resource.Item_GenVerify, 
	Resource.Item_Verify, Resource.Item_8Tiff, Resource.Item_Tiff2PDF, 
Resource.Item_JTPDecrypt, Resource.Item_FAM, Resource.Item_XY, Resource.Item_DJ, 
Resource.Item_XJ, Resource.Item_PDFColor, Resource.Item_ScreenLoadBalance, 
	Resource.Item_ProofLoadBalance, Resource.Item_RemoteVerify,
Resource.Item_WideColor, Resource.Item_CoinShape, Resource.Item_TShape, 
Resource.Item_Hexagonal, Resource.Item_CoatedPaperProof, Resource.Item_ZoneTrap, 
Resource.Item_LowResPDF, Resource.Item_AGFAINK, Resource.Item_DMS, 
	Resource.Item_ScreenInk, Resource.Item_CoatedPaperProof2, Resource.Item_NewImpose,
Resource.Item_ProofLib,Resource.Item_BarCode,Resource.Item_RCaiInkjet,
Resource.Item_RCaiDigiPrint,Resource.Item_RCaiTradProof,Resource.Item_FlexoRound,
Resource.Item_Dot,Resource.Item_Balance,Resource.Item_KoreaFont,Resource.Item_MiracleC,
	Resource.Item_AutoMark,Resource.Item_EagleAMF,Resource.Item_PageNumber,
	string.Empty,string.Empty,string.Empty,string.Empty,Resource.Item_InkConvert
};





            // Only the shorter of the two lengths is walked, so extra flags or extra names are
            // ignored instead of being read past the end.
            int l = ItemList.Length<tempNum.Length?ItemList.Length:tempNum.Length;
            for (int i = 0; i < l; i++)
            {
                // Any value other than 1, including 0 or 2, leaves the module out.
                if (tempNum[i] == 1) //1表示加密锁拥有该模块
                {
                    lstJTPName.Add(ItemList[i]);
                    lstJTPHas.Add(Resource.Item_Yes);
                }
            }
        }


        /// <summary>
        /// Adds modules that carry a count, matched by index to ItemNumList; an entry with count 3
        /// gets Item_Num followed by " 3".
        /// </summary>
        private void SetJTPNumInfo() //获取存在Printer的数量信息
        {
            object tempObj = m_dongleOp.GetDongleNum();
            short[] temp=(short[])tempObj;
            string[] ItemNumList = {Resource.Item_Normalizer,Resource.Item_Client, 
                                Resource.Inx
                                   };

            // Bounded by the shorter array, as in SetJTPHasOrNoInfo.
            int l = temp.Length<ItemNumList.Length?temp.Length:ItemNumList.Length;
            for (int i = 0; i < l; i++)
            {
                // Counts of zero or below are left out.
                if (temp[i] > 0)
                {
                    lstJTPName.Add(ItemNumList[i]);
                    string tempTip = Resource.Item_Num + " " + temp[i].ToString();
                    lstJTPHas.Add(tempTip);
                }
            }    
        }

        /// <summary>
        /// Adds modules that carry a level, matched by index to ItemLvlList; a value of 2 gives
        /// Item_Level followed by " 2". Zero and negative values are left out.
        /// </summary>
        private void SetJTPLevelInfo() //获取参数有具体数字的模块
        {
            object tempObj=m_dongleOp.GetDongleLevel();
            short[] temp=(short[])tempObj;
            string[] ItemLvlList = {Resource.Item_LowTiff,Resource.Item_HighTiff, 
                                Resource.Item_MergeSingle,Resource.Item_MergeMulti, 
                                Resource.Item_ScriptVer,Resource.Item_PMP,
                                Resource.Item_TiffHigh
                                   };



            int l = temp.Length < ItemLvlList.Length ? temp.Length : ItemLvlList.Length;
            for (int i = 0; i < l; i++)
            {
                if (temp[i] > 0)
                {
                    lstJTPName.Add(ItemLvlList[i]);
                    string tempTip = Resource.Item_Level + " " + temp[i].ToString();
                    lstJTPHas.Add(tempTip);
                }
            }        
        }


        /// <summary>
        /// Reads an array that holds a count and a level for each module in Item_NumlvlList and
        /// adds the modules whose count is above zero.
        /// </summary>
        private void SetJTPNumLevelInfo() //获取具有数字和级别的模块
        {
            object tempObj=m_dongleOp.GetDongleNumLvl();
            short[] temp=(short[])tempObj;
            string[] Item_NumlvlList = {Resource.Item_Printer,Resource.Item_ColorPrinter,
                                    Resource.Item_PDFScreen, Resource.Item_PepScreen,
                                    Resource.Item_Proof,Resource.Item_PostProof, Resource.Item_Device,
                                    Resource.Item_OceK6250, Resource.Item_FZP5200,
                                    Resource.Item_HPIndigo, Resource.Item_FZC7000,
                                    Resource.Item_OceK135, Resource.Item_OceK2110,Resource.Item_Bizhub
                                       };


            //每个模块在temp中占两项：数量和级别
            int l = temp.Length < Item_NumlvlList.Length ? temp.Length : Item_NumlvlList.Length;
            // i walks the names while j walks the pairs, advancing two per name in both branches.
            // For {2, 3, 0, 0, 1, 5} the first module gets count 2 and level 3, the second is
            // skipped, and the third gets count 1 and level 5.
            for (int i = 0, j = 0; i < l; i++, j++)
            {
                if (temp[j] > 0)
                {
                    lstJTPName.Add(Item_NumlvlList[i]);
                    string tempTip = Resource.Item_Num + " " + temp[j].ToString() + "  " + Resource.Item_Level + " " + temp[++j].ToString();
                    lstJTPHas.Add(tempTip);
                }
                else
                {
                    j++;}
            }
 
        }

        /// <summary>
        /// Lays the parallel lists into the grid two entries per row, then turns off scroll bar
        /// limits and sorting.
        /// </summary>
        private void SetDataToGrid() //将得到的模块信息写到gird里面
        {
            int j = 0;

            // Count / 2 full rows take entries 0 and 1, 2 and 3, and so on; with 5 entries this
            // gives two rows.
            for (int i = 0; i < lstJTPName.Count / 2; i++)
            {
                string[] str = { lstJTPName[j], lstJTPHas[j], lstJTPName[j + 1], lstJTPHas[j + 1] };


                dataGridView1.Rows.Add(str);

                j = j + 2;
            }

            //将余下的奇数的名字和信息也加进去
            if (lstJTPName.Count % 2 != 0)
            {
                // With an odd count the last entry gets a row of its own with the right pair
                // empty, for example entry 4 of 5.
                string[] str1 = { lstJTPName[lstJTPName.Count - 1], lstJTPHas[lstJTPName.Count - 1], "", "" };
                dataGridView1.Rows.Add(str1);
            }

            //滚动条使用规则设置为显示    
            dataGridView1.ScrollBars = ScrollBars.Both;
            //禁止排序   

            for (int i = 0; i < dataGridView1.Columns.Count; i++)
            {
                // Sorting stays off so the order of rows and the pairing of the columns stay as
                // they were built.
                dataGridView1.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
            }
        }

        /// <summary>
        /// Writes the PART1 header and four fixed rows of basic data, reading each value from the
        /// dongle first.
        /// </summary>
        private void SetPartOneInfo()
        {
            string Time = GetTime();
            string Language = GetLangID();
            string Country = GetLocation();
            string DongleID = GetDongleID();
            string DeviceID = GetDeviceID();
            // Besides reading the value, this call may show the verification message box.
            string VerifyTime = GetVerifyTime();


            dataGridView1.Rows.Add("PART1", "", "", ""); //one

            // The header is styled as row 0, which only holds because this is the first method to
            // add rows to an empty grid.
            dataGridView1.Rows[0].DefaultCellStyle.BackColor = Color.LightGray;
            dataGridView1.Rows.Add(Resource.Row_ProName, Resource.Item_ProductName, Resource.Row_Version,"6660"); //two
            dataGridView1.Rows.Add(Resource.Row_VerLang, Language, Resource.Row_Loc, Country); //three
            dataGridView1.Rows.Add(Resource.Row_DongleID, DongleID, Resource.Row_DeviceID, DeviceID); //four
            dataGridView1.Rows.Add(Resource.Row_Deadline, Time, "", ""); //five

        }

        private void SetPartTwoInfo()
        {
            dataGridView1.Rows.Add("PART2", "", "", ""); //one
            // Later sections look up their header by the last row index because the number of rows
            // above them depends on the dongle data.
            int rowIndex = dataGridView1.Rows.Count - 1;
            dataGridView1.Rows[rowIndex].DefaultCellStyle.BackColor = Color.LightGray;

            //在lstPartTwo和lstJTPName里面名称一样的就提取出来
            for (int j = 0; j < lstPartTwo.Count; j++)
            {
                // Each name in lstPartTwo is looked up in lstJTPName, and the first match wins, so
                // if a name was added twice, the earlier entry from UpdateBasicDataGridView's call
                // order is used.
                bool flag = false;
                
                for (int i = 0; i < lstJTPName.Count; i++)
                {
                    if (lstPartTwo[j].Equals(lstJTPName[i]))
                    {
                        lstPartTwoHas.Add(lstJTPHas[i]);
                        flag = true;
                        break;
                    }
                }
                if (flag == false)
                {
                    // The unmatched name is removed from the field list itself and j is stepped
                    // back so the element that moved into its slot is still checked.
                    lstPartTwo.Remove(lstPartTwo[j]);
                    j--;
                }
            }

            //将获取的信息加到datagrid上
            int temp = lstPartTwo.Count > lstPartTwoHas.Count ? lstPartTwoHas.Count : lstPartTwo.Count;

            // Pairs entries two per row; when the count is odd the last entry gets a row with
            // blank right columns. With 3 matches this gives rows (0, 1) and (2, blank); with 0
            // matches only the header is added.
            for (int i = 0; i <= temp - 1; i += 2)
            {
                //如果是最后一项，只有前两列有内容
                if (i == temp - 1)
                {
                    dataGridView1.Rows.Add(lstPartTwo[i], lstPartTwoHas[i], "", "");
                }
                else
                {
                    dataGridView1.Rows.Add(lstPartTwo[i], lstPartTwoHas[i], lstPartTwo[i + 1], lstPartTwoHas[i + 1]);
                }
            }
        }


        /// <summary>
        /// Same filter and pairing as SetPartTwoInfo, applied to lstPartThree under a PART3 header.
        /// </summary>
        private void SetPartThreeInfo()
        {
            dataGridView1.Rows.Add("PART3", "", "", "");
            int rowIndex = dataGridView1.Rows.Count - 1;
            dataGridView1.Rows[rowIndex].DefaultCellStyle.BackColor = Color.LightGray;
            
            //将加密锁已经有的模块和其他集合比较
            for (int i = 0; i < lstPartThree.Count; i++)
            {
                // Set to true once a match is found, so that only unmatched names are removed.
                bool flag = false;

                //没有这个判断，会导致列表显示错误
                for (int j = 0; j < lstJTPName.Count; j++)
                {
                    if (lstPartThree[i].Equals(lstJTPName[j]))
                    {
                        lstPartThreeHas.Add(lstJTPHas[j]);
                        //跳出第二层循环
                        flag = true;
                        break;
                    }
                }
                if (flag == false)
                {
                    // Removing shifts the next name into index i, so i is decremented to check it
                    // on the next pass.
                    lstPartThree.Remove(lstPartThree[i]);
                    i--;
                }
            }

            // After filtering both lists have the same length; the smaller of the two is used as
            // the bound.
            int temp = lstPartThree.Count > lstPartThreeHas.Count ? lstPartThreeHas.Count : lstPartThree.Count;

            // With an odd count the last entry gets its own row with blank right columns.
            for (int i = 0; i <= temp - 1; i += 2)
            {
                if (i == temp - 1)
                {
                    dataGridView1.Rows.Add(lstPartThree[i], lstPartThreeHas[i], "", "");
                }
                else
                {
                    dataGridView1.Rows.Add(lstPartThree[i], lstPartThreeHas[i], lstPartThree[i + 1], lstPartThreeHas[i + 1]);
                }
            }
        }

        /// <summary>
        /// Same filter and pairing as SetPartTwoInfo, applied to lstPartFour under a PART4 header.
        /// </summary>
        private void SetPartFourInfo()
        {
            dataGridView1.Rows.Add("PART4", "", "", "");
            int rowIndex = dataGridView1.Rows.Count - 1;
            dataGridView1.Rows[rowIndex].DefaultCellStyle.BackColor = Color.LightGray;

            for (int i = 0; i < lstPartFour.Count; i++)
            {
                bool flag = false;

                //没有这个判断，会导致列表显示错误
                for (int j = 0; j < lstJTPName.Count; j++)
                {
                    if (lstPartFour[i].Equals(lstJTPName[j]))
                    {
                        lstPartFourHas.Add(lstJTPHas[j]);
                        flag = true;
                        break;
                    }
                }

                if (flag == false)
                {
                    // The removal is permanent on the field, so a later call starts from the
                    // narrowed list.
                    lstPartFour.Remove(lstPartFour[i]);
                    i--;
                }
            }
            //比较完后，将结果集list的内容送到dataGridView里面
            int temp = lstPartFour.Count > lstPartFourHas.Count ? lstPartFourHas.Count : lstPartFour.Count;
            //每一行添加4个内容，分别在1和2列，在3和4列。共同占一行
            for (int i = 0; i <= temp - 1; i += 2)
            {
                // An odd last entry takes a row with blank right columns.
                if (i == temp - 1)
                {
                    dataGridView1.Rows.Add(lstPartFour[i], lstPartFourHas[i], "", "");
                }
                else
                {
                    dataGridView1.Rows.Add(lstPartFour[i], lstPartFourHas[i], lstPartFour[i + 1], lstPartFourHas[i + 1]);
                }

            }
        }

        /// <summary>
        /// Same filter and pairing as SetPartTwoInfo, applied to lstPartFive under a PART5 header.
        /// </summary>
        private void SetPartFiveInfo()
        {
            dataGridView1.Rows.Add("PART5", "", "", "");
            int rowIndex = dataGridView1.Rows.Count - 1;
            dataGridView1.Rows[rowIndex].DefaultCellStyle.BackColor = Color.LightGray;

            for (int i = 0; i < lstPartFive.Count; i++)
            {
                bool flag = false;

                //没有这个判断，会导致列表显示错误
                for (int j = 0; j < lstJTPName.Count; j++)
                {
                    if (lstPartFive[i].Equals(lstJTPName[j]))
                    {
                        lstPartFiveHas.Add(lstJTPHas[j]);
                        flag = true;
                        break;
                    }
                }

                if (flag == false)
                {
                    // Stepping i back keeps the element that moved into the freed slot from being
                    // skipped.
                    lstPartFive.Remove(lstPartFive[i]);
                    i--;
                }
            }

            // The bound is the shorter of the name and status lists.
            int temp = lstPartFive.Count > lstPartFiveHas.Count ? lstPartFiveHas.Count : lstPartFive.Count;

            for (int i = 0; i <= temp - 1; i += 2)
            {
                if (i == temp - 1)
                {
                    dataGridView1.Rows.Add(lstPartFive[i], lstPartFiveHas[i], "", "");
                }
                else
                {
                    dataGridView1.Rows.Add(lstPartFive[i], lstPartFiveHas[i], lstPartFive[i + 1], lstPartFiveHas[i + 1]);
                }
            }
        }

        /// <summary>
        /// The call order fixes the order of sections in the grid, and SetPartOneInfo must run
        /// first because it styles row 0 as its header.
        /// </summary>
        private void SetInfoToGrid()  //将所有分部分的信息加到grid上
        {
            SetPartOneInfo();  //基本信息
            SetPartTwoInfo();
            SetPartThreeInfo();
            SetPartFourInfo();
            SetPartFiveInfo();
        }

        /// <summary>
        /// Builds the whole grid from the dongle. The columns must exist before rows are added, and
        /// all four lists must be read before SetInfoToGrid, because the section methods only match
        /// against names already in lstJTPName.
        /// </summary>
        private void UpdateBasicDataGridView() //更新DataGridView
        {
            SetGridViewInfo();  //设置DataGridView的属性

            // This runs first, so its entries come first in lstJTPName and win any name match over
            // later ones.
            SetJTPHasOrNoInfo();  //获取参数为1的模块
            SetJTPNumInfo();  //获取存在Printer的数量信息
            SetJTPLevelInfo();  //获取参数有具体数字的模块
            SetJTPNumLevelInfo();  //获取具有数字和级别的模块

            // Each section takes only the names that the four reads above added to lstJTPName.
            SetInfoToGrid();

            //禁止排序   不能指定点击列进行重新排序 
            for (int i = 0; i < dataGridView1.Columns.Count; i++)
            {
                dataGridView1.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
            }
        }
        #endregion

        #region 将统计的信息保存为TXT
		#region　新的路径方式和格式设置
		/// <summary>
		/// Reads the JobPath value from the product's subkey under HKEY_LOCAL_MACHINE. A missing
		/// subkey or value gives null, and the chained call then throws a NullReferenceException.
		/// </summary>
		private string GetJobPath()
        {

            RegistryKey retkey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Beldevo\Elecroc");
            string jobPath = retkey.GetValue("JobPath").ToString();
            return jobPath;
        }
		/// <summary>
        /// 设置输入字符串的长度，不足的用空格补齐
        /// </summary>
        /// <remarks>
        /// 英文符号和数字符号在gb2312编码中是一个字节，而中文符是两个字节，
        /// 因此按字节数计算长度，保证排版对齐。
        /// 长度大于等于设置长度时原样返回。
        /// </remarks>
        /// <param name="s">输入字符串</param>
        /// <param name="width">输入字符长度，负数表示左对齐</param>
        /// <returns></returns>
        public static string StrFormat(string s, int width)
        {
            // Length is measured in gb2312 bytes, so a Chinese character counts as two.
            Encoding encode = System.Text.Encoding.GetEncoding("gb2312");
            byte[] bytes = encode.GetBytes(s);

            bool bLeft = width < 0; //判断是右对齐还是左对齐
            if (width < 0) width = -width;

            // Example: "AB" with width -6 has 2 bytes, so it is padded on the right to 6 - 2 + 2 =
            // 6 characters; "中文" has 4 bytes and is padded to 4 characters, which is also 6 bytes.
            if (bytes.Length >= width) return s;

            if (bLeft)
            {
                // 左对齐， 不足的用空格补
                return s.PadRight(width - bytes.Length + s.Length);
            }

            // 右对齐， 不足的用空格补齐
            return s.PadLeft(width - bytes.Length + s.Length);
        }
		#endregion
		/// <summary>
		/// Writes the title, the column headers and every grid row to DongleInfo.ini in the job
		/// folder, with each cell padded to 32 gb2312 bytes so four cells make one aligned line.
		/// </summary>
		private void SaveDataToTXT()
        {
			string jobPath = GetJobPath();
            string filePath = jobPath + "\\DongleInfo.ini";
            string temp = "";
            // The StreamWriter replaces any existing file, and the using block closes it even if a
            // write throws.
            using (StreamWriter wr = new StreamWriter(filePath))
            {
                wr.Write("                                       ");
                wr.Write(Resource.Title);
                wr.WriteLine("");
                string value = "";
                // The header line prints the names of the four columns, two repeated pairs.
                for (int i = 0; i < this.dataGridView1.Columns.Count; i++)
                {
                    value = dataGridView1.Columns[i].Name.ToString();
					//一行显示四列
					wr.Write(StrFormat(value,-32));
                }
                wr.WriteLine("");
				for (int i = 0; i < this.dataGridView1.Rows.Count; i++)
                {
                    for (int j = 0; j < this.dataGridView1.Columns.Count; j++)
                    {
                        // Every cell was added as a string, and since AllowUserToAddRows is false
                        // there is no empty new row whose null Value would make ToString throw.
                        temp = dataGridView1.Rows[i].Cells[j].Value.ToString();
                        //一行显示四列
						wr.Write(StrFormat(temp,-32));
					}
                    wr.WriteLine("");
                }
            }
        }
        #endregion
        #region MenuEvent
        /// <summary>
        /// When the grid is hidden, repeats the success path of InitializeDongle if the stored code
        /// is 0; otherwise it shows the error code text and closes the form.
        /// </summary>
        private void moduleListToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.splitContainer1.Visible == false)
            {
                if (nInitialSuc == 0)
                {
                    UpdateBasicDataGridView();
                    m_dongleOp.Uninitialize();

                    //将统计的信息保存为TXT
                    SaveDataToTXT();

                    this.splitContainer1.Visible = true;
                    this.label1.Visible = true;
                    this.dataGridView1.Visible = true;
                    return;
                }
                // Only the code is passed here, so the resource format gets a single argument.
                string temp = string.Format(Resource.ErrorCode, nInitialSuc);
                MessageBox.Show(temp);
                this.Close();
            }
            
        }


        private void HelpAbout_Click(object sender, EventArgs e)
        {
            MessageBoxButtons messButton = MessageBoxButtons.OK;
            DialogResult dr = MessageBox.Show(Resource.CopyRight, Resource.About, messButton);
        }
        /// <summary>
        /// Closes the form, which ends the application only if this is the main form.
        /// </summary>
        private void FileExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Prints the grid through PrintClass after the user confirms the print dialog, naming the
        /// document after the dongle ID and the current date.
        /// </summary>
        private void FilePrint_Click(object sender, EventArgs e)
        {
            PrintDialog printDialog1 = new PrintDialog();
            printDialog1.Document = printDocument;
            // PrintClass is set up with the current grid before the dialog opens, so it prints the
            // rows as they are now.
            printClass.DataGridViewPrinter(dataGridView1, printDocument, true, true, Resource.PrintTitle, new Font("Tahoma", 8), Color.Blue, false);

            // Constructing a second Form1 reruns its whole constructor, so the dongle is connected
            // and read again and DongleInfo.ini is rewritten before GetDongleID is called on the
            // new instance.
            Form1 temp=new Form1();
            string strTemp=temp.GetDongleID();

            string docName = "{0}_License Information_{1}{2}{3}";
            // Year, month and day are joined with no separators or zero padding, so one-digit
            // months and days give shorter names.
            docName = string.Format(docName, strTemp, DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            printDialog1.Document.DocumentName = docName;


            // Any result other than Cancel prints; exceptions from printing are shown in a message
            // box instead of being passed on.
            if (printDialog1.ShowDialog() != DialogResult.Cancel)
            {
                try
                {
                    printDocument.Print();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Sets up PrintClass the same way as FilePrint_Click and shows the pages in a preview
        /// dialog without printing.
        /// </summary>
        private void FilePrintPreview_Click(object sender, EventArgs e)
        {
            PrintPreviewDialog printPreviewDialog1 = new PrintPreviewDialog();
            printPreviewDialog1.Document = printDocument;
            printClass.DataGridViewPrinter(dataGridView1, printDocument, true, true, Resource.PrintTitle, new Font("Tahoma", 8), Color.Blue, false);
            printPreviewDialog1.ShowDialog();
        }
        #endregion
    }
}
