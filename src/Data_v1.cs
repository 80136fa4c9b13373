/*
 * Builds the catalogue of readable data items for a meter and supplies the handlers that read
 * them. The constructor creates a flat DataSection and a tree Section, adds three top-level tree
 * nodes, then uses the create* factories to build items and register each one in both containers
 * under a parent index. Each factory sets an item's tariff IDs and measurement channels (DataMC)
 * and subscribes handlers to the item's events (OnGetData, OnGetData40, OnGetDataInfo,
 * OnGetDataLastIndex, OnGetMCInfo), which the item raises when data is requested. Meter access
 * goes through the static ce308.Prot.dll, either by DLMS calls or by text commands whose replies
 * are read from valuesArr. The static fields minMC, maxMC, tarifFind and dtFind are the search
 * keys for the static Find* predicates, so they must be set before a search, and they are shared
 * by every instance.
 */
using System;
using System.Collections.Generic;

namespace v1
{
    unsafe partial class Data_v1
    {
        ReadDataQual readDataQual;
        ReadCurrentData readCurrData;


        private string[] defCaptObjects;
        /// <summary>
        /// Flat container holding every registered item; AddItem keeps it in step with data_tree.
        /// </summary>
        public TPO.Data.DataSection data_section;
        /// <summary>
        /// Tree view of the same items, where each item hangs under one of the top-level nodes the
        /// constructor adds.
        /// </summary>
        public TPO.Section data_tree;

        /// <summary>
        /// Registers one item in both containers, the flat section first and then the tree under
        /// parentIndex. The constructor only passes 0, 1 or 2, after it has added the three
        /// top-level nodes.
        /// </summary>
        private void AddItem(TPO.Data.DataItem item, int parentIndex)
        {
            data_section.AddItem(item);
            data_tree.AddItem(item, parentIndex);
        }

        public Data_v1()
        {
            this.data_section = new TPO.Data.DataSection();
            this.data_tree = new TPO.Section();
            this.readDataQual = new ReadDataQual();
            defCaptObjects = new string[0];

            // The three top-level nodes take parent -1 and must exist before any AddItem call
            // refers to them by index.
            data_tree.AddTreeItem(1310, true, -1, TPO.SectionType.DATA);
            data_tree.AddTreeItem(1311, true, -1, TPO.SectionType.DATA);
            data_tree.AddTreeItem(1312, true, -1, TPO.SectionType.DATA);
            // The quality item (id 20) and the PAVER item (id 21) go under node 2.
            AddItem(readDataQual.createQual208(20), 2);
            AddItem(createPAVER(21), 2);
           
            // createPeriodArhiv208 switches on id-5, so id 5 selects case 0, the current values.
            AddItem(createPeriodArhiv208(5, 1307, 4, 6), 0);
            
            // Traced through id-5: ids 10, 12 and 14 give cases 5, 7 and 9 (day, month and year at
            // a fixed moment), and they share valueType 4.
            AddItem(createPeriodArhiv208(10, 1301, 4, 3), 0);
            AddItem(createPeriodArhiv208(12, 1300, 4, 4), 0);
            AddItem(createPeriodArhiv208(14, 1304, 4, 5), 0);
           
            // Ids 11, 13 and 15 give cases 6, 8 and 10, the variants with a given time, and they
            // share valueType 5.
            AddItem(createPeriodArhiv208(11, 1303, 5, 3), 0);
            AddItem(createPeriodArhiv208(13, 1302, 5, 4), 0);
            AddItem(createPeriodArhiv208(15, 1305, 5, 5), 0);

            // The two profile items (ids 25 and 26) go under node 1, and so does every MC entry
            // they define.
            AddItem(createProfil(25, 7910, 1, 1), 1);
            AddItem(createProfil25(26, 7920, 1, 1), 1);


            
            // The maximum item (id 16) is added last, under node 0.
            AddItem(createMax(16, 1306, 2, 4), 0);
        }
        /// <summary>
        /// Builds an item with three tariffs (1320 to 1322) and one channel, 1100, whose data comes
        /// from GetMaxData.
        /// </summary>
        public TPO.Data.DataItem createMax(int id, int captID, int valueType, int periodType)
        {
            TPO.Data.DataItem item = new TPO.Data.DataItem(id, captID, true);
            item.InitDataItem(true, false, (sbyte)valueType, (byte)periodType, 1);

            for (int i = 0; i < 3; i++)
                item.AddTarif(1320 + i);

            item.AddMC(new TPO.Data.DataMC(1100, 3, 1, 10, false));
            item.OnGetData += GetMaxData;
            return item;
        }
        /// <summary>
        /// Builds a period-archive item with 14 tariffs (1200 to 1210, then 1211 to 1213) and four
        /// channels, 1100 to 1103. The third DataMC argument runs from 1 to 4.
        /// </summary>
        public TPO.Data.DataItem createPeriodArhiv(int id, int captID, int valueType, int periodType)
        {
            TPO.Data.DataItem item = new TPO.Data.DataItem(id, captID, true);
            item.InitDataItem(true, false, (sbyte)valueType, (byte)periodType, 1);

            for (int i = 0; i < 11; i++)
                item.AddTarif(1200 + i);


            for (int i = 0; i < 3; i++)
                item.AddTarif(1211 + i);

            item.AddMC(new TPO.Data.DataMC(1100, 3, 1, 10, false));
            item.AddMC(new TPO.Data.DataMC(1101, 3, 2, 10, false));
            item.AddMC(new TPO.Data.DataMC(1102, 3, 3, 10, false));
            item.AddMC(new TPO.Data.DataMC(1103, 3, 4, 10, false));

            // Only cases 0 and 5 to 10 attach a reader. Cases 1 to 4, and any id outside 5 to 15,
            // return an item with no OnGetData handler. Only cases 0 and 7 also attach the CData40
            // handlers and a last-index handler.
            switch (id-5)
            {
                case 0:  //Текущие
                    item.OnGetData += new TPO.Data.GetDataItemEventHandler(GetCurrFixByMask);
                    item.OnGetDataLastIndex += new TPO.Data.GetDataLastIndexEventHandler(GetDataLastIndexOne);
                    item.OnGetData40 += new TPO.Data.GetDataItem40EventHandler(GetCurrFixByMask40);

                    break;
                case 1:  //Текущие после сброса
                    break;
                case 2:  //Дневные расчетные
                    break;
                case 3:  //Месячные расчетные
                    break;
                case 4:  //Годовые расчетные
                    break;
                case 5:  //Дневные фиксированный день, фиксированный момент 
                    item.OnGetData += new TPO.Data.GetDataItemEventHandler(GetDayDateFix);

                    break;
                case 6:  //Дневные  фиксированный день, задаваемое время 
                    item.OnGetData += new TPO.Data.GetDataItemEventHandler(GetDayDateBy);
                    break;
                case 7:  //Месячные фиксированный месяц, фиксированный момент 
                    item.OnGetData += new TPO.Data.GetDataItemEventHandler(GetMonthDateFix);
                    item.OnGetDataLastIndex += new TPO.Data.GetDataLastIndexEventHandler(GetDataLastIndexMonth);
                    item.OnGetData40 += new TPO.Data.GetDataItem40EventHandler(GetMonthDateFix40);
                    break;
                case 8:  //Месячные фиксированный месяц, задаваемое время 
                    item.OnGetData += new TPO.Data.GetDataItemEventHandler(GetMonthDateBy);
                    break;
                case 9:  //Годовые  фиксированный год, фиксированный момент 
                    item.OnGetData += new TPO.Data.GetDataItemEventHandler(GetYearDateFix);
                    break;
                case 10: //Годовые фиксированный год, задаваемое время
                    item.OnGetData += new TPO.Data.GetDataItemEventHandler(GetYearDateBy);
                    break;
                default:
                    break;
            }
            return item;
        }
        /// <summary>
        /// Same layout as createProfil, but its data comes from GetProf25Data in place of
        /// GetProfData.
        /// </summary>
        public TPO.Data.DataItem createProfil25(int id, int captID, int valueType, int periodType)
        {
            TPO.Data.DataItem item = new TPO.Data.DataItem(id, captID, true);

            // Unlike the archive items, this call passes false as the first flag and 30 as the
            // last argument.
            item.InitDataItem(false, false, (sbyte)valueType, (byte)periodType, 30);

            item.AddTarif(6002);
            // Channel 7916 is added first, so it becomes MCList[0], ahead of 7911 to 7915.
            item.AddMC(new TPO.Data.DataMC(7916, 3, 1, 10, true)); 
            item.AddMC(new TPO.Data.DataMC(7911, 3, 1, 10, true)); 
            item.AddMC(new TPO.Data.DataMC(7912, 3, 1, 10, true)); 
            item.AddMC(new TPO.Data.DataMC(7913, 3, 1, 10, true)); 
            item.AddMC(new TPO.Data.DataMC(7914, 3, 1, 10, true)); 
            item.AddMC(new TPO.Data.DataMC(7915, 3, 1, 10, true));
            // The loop bound of 6 matches the six AddMC calls above, so it must change if a
            // channel is added or removed.
            for (int i = 0; i < 6; i++)
            {
                item.MCList[i].OnGetMCInfo += new TPO.Data.GetMCInfoEventHandler(GetProfMCInfo);
            }

            item.OnGetData += new TPO.Data.GetDataItemEventHandler(GetProf25Data);
            item.OnGetDataInfo += new TPO.Data.GetDataInfoEventHandler(GetProfDataInfo);
            return item;
        }
        public TPO.Data.DataItem createProfil(int id, int captID, int valueType, int periodType)
        {
            TPO.Data.DataItem item = new TPO.Data.DataItem(id, captID, true);
            
                // Same settings and tariff as createProfil25, so the two profile items differ only
                // in their OnGetData handler.
                item.InitDataItem(false, false, (sbyte)valueType, (byte)periodType, 30);

                item.AddTarif(6002);
                item.AddMC(new TPO.Data.DataMC(7916, 3, 1, 10,true));
                item.AddMC(new TPO.Data.DataMC(7911, 3, 1, 10,true));
                item.AddMC(new TPO.Data.DataMC(7912, 3, 1, 10,true));
                item.AddMC(new TPO.Data.DataMC(7913, 3, 1, 10,true));
                item.AddMC(new TPO.Data.DataMC(7914, 3, 1, 10,true));
                item.AddMC(new TPO.Data.DataMC(7915, 3, 1, 10,true));
                for (int i = 0; i < 6; i++)
                {
                    item.MCList[i].OnGetMCInfo += new TPO.Data.GetMCInfoEventHandler(GetProfMCInfo);
                }

                item.OnGetData += new TPO.Data.GetDataItemEventHandler(GetProfData);
                item.OnGetDataInfo += new TPO.Data.GetDataInfoEventHandler(GetProfDataInfo);
          
            return item;
        }
        /// <summary>
        /// Reports one interval per day and takes the interval count from the shared static taver
        /// after ReadTaver runs. The cast to ushort keeps only the low 16 bits.
        /// </summary>
        public void GetProfDataInfo(SESSION Session, DATA_INFO* pDataInfo, bool* IsOpenSes)
        {
            ReadTaver(Session,IsOpenSes,true);

                pDataInfo->IntervalPerDay = 1;
                pDataInfo->Intervals = (ushort)taver;
                pDataInfo->ValueType = 5; //double
           
        }
        /// <summary>
        /// Like createPeriodArhiv but with tariffs 1215 and 1216 instead of 1211 to 1213, and every
        /// dated branch also registers a last-index handler: 128 for days, Module1.monthDepth for months,
        /// 10 for years.
        /// </summary>
        public TPO.Data.DataItem createPeriodArhiv208(int id, int captID, int valueType, int periodType)
        {
            // Besides the tariff and handler differences its summary describes, the item's flags,
            // channels and case mapping match createPeriodArhiv.
            TPO.Data.DataItem item = new TPO.Data.DataItem(id, captID, true);
            item.InitDataItem(true, false, (sbyte)valueType, (byte)periodType, 1);

            for (int i = 0; i < 11; i++)
                item.AddTarif(1200 + i);

            // Adds two tariffs, 1215 and 1216.
            for (int i = 0; i < 2; i++)
                item.AddTarif(1215 + i);

            item.AddMC(new TPO.Data.DataMC(1100, 3, 1, 10, false));
            item.AddMC(new TPO.Data.DataMC(1101, 3, 2, 10, false));
            item.AddMC(new TPO.Data.DataMC(1102, 3, 3, 10, false));
            item.AddMC(new TPO.Data.DataMC(1103, 3, 4, 10, false));
            // The switch key is id-5, so id 12 selects case 7.
            switch (id-5)
            {
                case 0:  //Текущие
                    item.OnGetData += new TPO.Data.GetDataItemEventHandler(GetCurrFixByMask);
                    item.OnGetDataLastIndex += new TPO.Data.GetDataLastIndexEventHandler(GetDataLastIndexOne);
                    break;
                case 1:  //Текущие после сброса
                    break;
                case 2:  //Дневные расчетные
                    break;
                case 3:  //Месячные расчетные
                    break;
                case 4:  //Годовые расчетные
                    break;
                case 5:  //Дневные фиксированный день, фиксированный момент 
                    item.OnGetData += new TPO.Data.GetDataItemEventHandler(GetDayDateFix);
                    item.OnGetDataLastIndex += new TPO.Data.GetDataLastIndexEventHandler(GetDataLastIndexDay);
                    break;
                case 6:  //Дневные  фиксированный день, задаваемое время 
                    item.OnGetData += new TPO.Data.GetDataItemEventHandler(GetDayDateBy);
                    item.OnGetDataLastIndex += new TPO.Data.GetDataLastIndexEventHandler(GetDataLastIndexDay);
                    break;
                case 7:  //Месячные фиксированный месяц, фиксированный момент 
                    item.OnGetData += new TPO.Data.GetDataItemEventHandler(GetMonthDateFix);
                    item.OnGetDataLastIndex += new TPO.Data.GetDataLastIndexEventHandler(GetDataLastIndexMonth);
                    break;
                case 8:  //Месячные фиксированный месяц, задаваемое время 
                    item.OnGetData += new TPO.Data.GetDataItemEventHandler(GetMonthDateBy);
                    item.OnGetDataLastIndex += new TPO.Data.GetDataLastIndexEventHandler(GetDataLastIndexMonth);
                    break;
                case 9:  //Годовые  фиксированный год, фиксированный момент 
                    item.OnGetData += new TPO.Data.GetDataItemEventHandler(GetYearDateFix);
                    item.OnGetDataLastIndex += new TPO.Data.GetDataLastIndexEventHandler(GetDataLastIndexYear);
                    break;
                case 10: //Годовые фиксированный год, задаваемое время
                    item.OnGetData += new TPO.Data.GetDataItemEventHandler(GetYearDateBy);
                    item.OnGetDataLastIndex += new TPO.Data.GetDataLastIndexEventHandler(GetDataLastIndexYear);
                    break;
                default:
                    break;
            }
            return item;
        }
        /// <summary>
        /// Appends value as a new line, creating the file if it does not exist. An empty value
        /// writes nothing. An I/O error is shown in a message box and not rethrown, and the finally
        /// block disposes the writer on both paths.
        /// </summary>
        public void SaveConstToFile(string fileName, string value)
        {
            System.IO.StreamWriter sw = null;
            if (value.Length > 0){
            try
            {

                if (!System.IO.File.Exists(fileName))
                {
                    sw = System.IO.File.CreateText(fileName);
                }
                else
                {
                    sw = System.IO.File.AppendText(fileName);
                }

                sw.WriteLine(value);

            }
            catch (Exception E)
            {
                System.Windows.Forms.MessageBox.Show(E.Message);
            }
            finally { if (sw != null) sw.Dispose(); }
            }

        }
        /// <summary>
        /// Reads the meter's clock. On DLMS it reads the clock object at OBIS 0.0.1.0.0.255.
        /// Otherwise it sends WATCH() and parses the text reply, and the session argument is not
        /// used.
        /// </summary>
        public static DateTime GetCurrentDTTime(SESSION session)
        {
            DateTime dt;
            if (ce308.Prot.dll.IsDLMS())
            {
               dt = ce308.Prot.dll.dlms_ReaIC8(session,"0.0.1.0.0.255");

            }
            else
            {
                ce308.Prot.dll.Read("WATCH()");
                // The reply is split on ':', '-', '.' and ','. For example, "14:05:30-3-21.06.24"
                // gives [14,05,30,3,21,06,24]. Fields 0 to 2 are the time and fields 4 to 6 the
                // date, and field 3 is not used.
                string[] mas = ce308.Prot.dll.valuesArr[0].Split(new char[] { ':', '-', '.', ',' });

                int hour, minute, second, day, month, year;

                hour = int.Parse(mas[0]);
                minute = int.Parse(mas[1]);
                second = int.Parse(mas[2]);
                day = int.Parse(mas[4]);
                month = int.Parse(mas[5]);
                year = int.Parse(mas[6]);

                // The year arrives as two digits, so 24 becomes 2024. A malformed field makes
                // int.Parse throw, and an impossible date makes the DateTime constructor throw.
                dt = new DateTime(year + 2000, month, day, hour, minute, second);
            }
            return dt;
        }
        /// <summary>
        /// Reads one dated entry of list listNumb at position index and returns the day after that
        /// date, at midnight.
        /// </summary>
        public DateTime GetLSTValue(int listNumb, int index)
        {
            // Clearing the array first makes valuesArr[0] the reply to this command and not a
            // stale value.
            ce308.Prot.dll.valuesArr.Clear();
            // For example, listNumb 1 and index 5 send "LST01(5)".
            ce308.Prot.dll.Read(string.Format("LST{0:D2}({1:D})", listNumb,index));
            string[] mas = ce308.Prot.dll.valuesArr[0].Split(new char[] { ':', '-', '.', ',' });

            int day, month, year;

            // A day or month of 0 is replaced by 1, so "00.00.24" becomes 1 Jan 2024 and the
            // method returns 2 Jan 2024. "15.03.24" returns 16 Mar 2024.
            day = int.Parse(mas[0]);day = day==0? 1 : day ;
            month = int.Parse(mas[1]);month = month==0? 1 : month;
            year = int.Parse(mas[2]);



            return new DateTime(year + 2000, month, day, 0, 0, 0) + new TimeSpan(1,0,0,0);
        }
        /// <summary>
        /// The six Get*Date* wrappers share one reader. The second argument selects day (1), month
        /// (2) or year (3). The flag is false for the fixed-moment variants and true for the
        /// given-time ones. The depth (128, Module1.monthDepth or 10) matches the last-index
        /// handlers, and the last argument runs 0, 1 or 2.
        /// </summary>
        public void GetDayDateFix(SESSION Session, List<TPO.Data.CData> datas, void* pProcessCallBack, bool* IsOpenSes)
        {
            GetDayDataXXMask(Session, 1, false,128, datas, pProcessCallBack, IsOpenSes, 0); 
        }
        public void GetDayDateBy(SESSION Session, List<TPO.Data.CData> datas, void* pProcessCallBack, bool* IsOpenSes)
        {
            GetDayDataXXMask(Session, 1,true,128, datas, pProcessCallBack, IsOpenSes, 0);
        }
        public void GetMonthDateFix(SESSION Session, List<TPO.Data.CData> datas, void* pProcessCallBack, bool* IsOpenSes)
        {
            GetDayDataXXMask(Session, 2, false,Module1.monthDepth, datas, pProcessCallBack, IsOpenSes, 1);
        }
        public void GetMonthDateBy(SESSION Session, List<TPO.Data.CData> datas, void* pProcessCallBack, bool* IsOpenSes)
        {
            GetDayDataXXMask(Session, 2, true,Module1.monthDepth, datas, pProcessCallBack, IsOpenSes, 1);
        }
        public void GetYearDateFix(SESSION Session, List<TPO.Data.CData> datas, void* pProcessCallBack, bool* IsOpenSes)
        {
            GetDayDataXXMask(Session, 3, false,10, datas, pProcessCallBack, IsOpenSes, 2);
        }
        public void GetYearDateBy(SESSION Session,List<TPO.Data.CData> datas, void* pProcessCallBack,  bool* IsOpenSes)
        {
            GetDayDataXXMask(Session, 3, true,10, datas, pProcessCallBack, IsOpenSes, 2);
        
        }
        /// <summary>
        /// Returns every position of dt in dtList in ascending order, or an empty list if it does
        /// not occur. Starting at -1 makes the first search begin at 0. For example, [a, b, a]
        /// searched for a gives [0, 2].
        /// </summary>
        public List<int> GetIndexes(List<DateTime> dtList, DateTime dt)
        {
            int i = -1;
            List<int> result = new List<int>(0);
            while (true)
            {
                i = dtList.IndexOf(dt,i+1);
                
                if (i < 0) break;
                else result.Add(i);
                
            }
            return result;

        }
        /// <summary>
        /// Adapts the CData40 request to the CData reader. Each entry's pdata pointer is wrapped in
        /// a CData, GetCurrFixByMask is called on that list, and then every entry gets the same
        /// meter time, read once after the values.
        /// </summary>
        public void GetCurrFixByMask40(SESSION Session, List<TPO.Data.CData40> datas, void* pProcessCallBack, bool* IsOpenSes)
        {
            int i;
            List<TPO.Data.CData> data = new List<TPO.Data.CData>(0);
            for (i=0;i < datas.Count;i++) data.Add(new TPO.Data.CData((DATA*)datas[i].pdata));

            GetCurrFixByMask(Session, data, pProcessCallBack, IsOpenSes);

            DateTime dt = GetCurrentDTTime(Session);
            for (i = 0; i < datas.Count; i++)
            {
                datas[i].DT = dt;
            }
        }
        /// <summary>
        /// Builds the PAVER item with captID 7930, valueType 7, period 1, one tariff (6002) and one
        /// channel (7930, code 57). Its last index is always 1.
        /// </summary>
        public TPO.Data.DataItem createPAVER(int id )
        {
            TPO.Data.DataItem item = new TPO.Data.DataItem(id, 7930, true);
            item.InitDataItem(false, false, 7, 1, 30);

            item.AddTarif(6002);
            item.AddMC(new TPO.Data.DataMC(7930, 3, 57, 10, false));
       
            item.OnGetData += new TPO.Data.GetDataItemEventHandler(GetPOWEPData);
            item.OnGetDataInfo += new TPO.Data.GetDataInfoEventHandler(GetPAVERDataInfo);
            // GetPAVERMCInfo reports group 3, code 57 and decimals 10, the same values this
            // channel was created with.
            item.MCList[0].OnGetMCInfo += new TPO.Data.GetMCInfoEventHandler(GetPAVERMCInfo);

            item.OnGetDataLastIndex += new TPO.Data.GetDataLastIndexEventHandler(GetDataLastIndexOne);
            item.OnGetData40 += new TPO.Data.GetDataItem40EventHandler(GetPAVERData40);

            return item;
        }
        /// <summary>
        /// Search keys shared by the static Find* predicates. FindBy_MCID_Index40 uses maxMC as an
        /// index value, not as an upper channel bound.
        /// </summary>
        private static int minMC=0;
        private static int maxMC=0;
        private static int tarifFind=0;
        /// <summary>
        /// Interval count last read from the meter, shared by every instance.
        /// </summary>
        private static int taver=0;
        private static byte[] profConfigVal = new byte[8];
        private static string[] profObis = new string[] { "", "", "", "", "", "", "", "" };
        /// <summary>
        /// Set once, when the type is first initialised.
        /// </summary>
        private static DateTime lastreadMonth = DateTime.Now;

        /// <summary>
        /// Reads TAVER(1) as a hex number, so "1E" gives 30, stores it in taver, and reports it as
        /// the interval count.
        /// </summary>
        public void GetPAVERDataInfo(SESSION Session, DATA_INFO* pDataInfo, bool* IsOpenSes)
        {
                if (!*IsOpenSes)
                {
                    ce308.Prot.dll.OpenSesWhithIdentif(Session, true);
                    *IsOpenSes = true;
                }
                ce308.Prot.dll.Read("TAVER(1)");
                taver = int.Parse(ce308.Prot.dll.valuesArr[0], System.Globalization.NumberStyles.HexNumber);

                // After the first block the flag is always true, so this branch always runs: the
                // session is closed and the flag cleared on return, even if the caller had it open
                // on entry.
                if (*IsOpenSes)
                {
                        ce308.Prot.dll.CloseSes();
                    *IsOpenSes = false;
                }
                pDataInfo->IntervalPerDay = 1;
                pDataInfo->Intervals = (ushort)taver;
                pDataInfo->ValueType = 7;
           
        }
       
        public void GetPAVERMCInfo(object sender, SESSION Session, bool* IsOpenSes, MC_INFO* pDesc)
        {

            pDesc->Group = 3;
            pDesc->Code = 57;
            pDesc->Dec = 10;
        }
        /// <summary>
        /// The last-index handlers return fixed depths: 1 for current data, 128 days,
        /// Module1.monthDepth months and 10 years. These match the depths the Get*Date* wrappers
        /// pass.
        /// </summary>
        public uint GetDataLastIndexOne()
        {
            return 1;
        }
        public uint GetDataLastIndexDay()
        {
            return 128;
        }
        public uint GetDataLastIndexMonth()
        {
            return (uint)Module1.monthDepth;
        }
        public uint GetDataLastIndexYear()
        {
            return 10;
        }
         /// <summary>
         /// Returns the first day of dt's month, or of the next month once dt reaches the billing
         /// day. For example, 20 March with billingDay 15 gives 1 April. A billingDay of 0 or 1
         /// always gives 1 March.
         /// </summary>
         private DateTime GetCurrentMonth(DateTime dt,int billingDay)
        {
            DateTime result = new DateTime(dt.Year, dt.Month, 1, 0, 0, 0);
            if (billingDay > 1)
            {
                if (dt.Day >= billingDay)
                    return result.AddMonths(1);
            }
            return result;
        }
         
         /// <summary>
         /// Drops the time of day and keeps the date at midnight.
         /// </summary>
         private static DateTime GetCurrentDate(DateTime dt)
         {
             return new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);
         }
         /// <summary>
         /// Returns 2 January of dt's year, or of the next year when dt falls in January after day
         /// dd. For example, 10 Jan with dd 5 gives 2 Jan of the next year, and 10 Feb gives 2 Jan
         /// of the same year.
         /// </summary>
         private DateTime GetCurrentYear(DateTime dt, int dd)
         {
             if (dt.Month == 1 && dt.Day > dd)
             {
                 return new DateTime(dt.Year, 1, 2, 0, 0, 0).AddYears(1);
             }
             else return new DateTime(dt.Year, 1, 2, 0, 0, 0);

         }

        /// <summary>
        /// With billingDay above 1 this returns that day in dt's month. DateTime throws
        /// ArgumentOutOfRangeException if the month is shorter, for example billingDay 31 in April.
        /// </summary>
        private DateTime GetCurrentMonthMax(DateTime dt, int billingDay)
        {
            DateTime result = new DateTime(dt.Year, dt.Month, 1, 0, 0, 0);
            if (billingDay > 1)
            {
                result = new DateTime(dt.Year, dt.Month, billingDay, 0, 0, 0);
               
            }
            return result;
        }
        private void SetValueToDayData(string val, TPO.Data.CData data,
            DateTime DTcurr, int cntInLST, bool isByDate, void* pProcessCallBack)
        {
            double d = TPO.Tools.ToDouble(val);
            this.SetValueToDayData(d, data,DTcurr, cntInLST,  isByDate, pProcessCallBack);
        }
        private void SetValueToDayData40(string val, TPO.Data.CData40 data,
            DateTime DTcurr, int cntInLST, bool isByDate, void* pProcessCallBack)
        {
            double d = TPO.Tools.ToDouble(val);
            this.SetValueToDayData40(d, data, DTcurr,  cntInLST, isByDate, pProcessCallBack);

        }



        /// <summary>
        /// Target date for the date-based predicates. Callers set it before a search, and it starts
        /// at 1 Jan 2000.
        /// </summary>
        static DateTime dtFind = new DateTime(2000, 1, 1);
        /// <summary>
        /// Matches the entry whose channel equals minMC and whose timestamp equals dtFind exactly.
        /// </summary>
        static bool FindByDT_MCID(TPO.Data.CData entity)
        {
            return entity.MCID == minMC && entity.DT == dtFind;
        }

        /// <summary>
        /// Subtracting one minute before taking the date counts a midnight end stamp toward the day
        /// before. For example, 2024-03-02 00:00 becomes 03-01 23:59, so it matches dtFind
        /// 2024-03-01.
        /// </summary>
        static bool FindByProfilDT_MCID(TPO.Data.CData entity)
        {
            DateTime dtr = entity.DT - new TimeSpan(0,0,1,0);
            DateTime dt = new DateTime(dtr.Year,dtr.Month,dtr.Day,0,0,0);
            return entity.MCID == minMC && dt == dtFind;
        }
 
        /// <summary>
        /// Reads the int at offset 10 ints (40 bytes) from pdata and compares it with maxMC. This
        /// requires pdata to point at a block at least 44 bytes long.
        /// </summary>
        static unsafe bool FindBy_MCID_Index40(TPO.Data.CData40 entity)
        {
            return entity.MCID == minMC && *((int*)entity.pdata + 10) == maxMC;
        }
        /// <summary>
        /// Same match as FindBy_MCID_Index40, with the added condition that the tariff equals
        /// tarifFind.
        /// </summary>
        static unsafe bool FindBy_MCID_Index_Tarif40(TPO.Data.CData40 entity)
        {
            return entity.MCID == minMC && *((int*)entity.pdata + 10) == maxMC && entity.TariffID == tarifFind;
        }
        /// <summary>
        /// CData40 version of FindByProfilDT_MCID, with the same one-minute shift before the date
        /// is taken.
        /// </summary>
        static bool FindByProfilDT_MCID40(TPO.Data.CData40 entity)
        {
            DateTime dtr = entity.DT - new TimeSpan(0, 0, 1, 0);
            DateTime dt = new DateTime(dtr.Year, dtr.Month, dtr.Day, 0, 0, 0);
            return entity.MCID == minMC && dt == dtFind;
        }

         /// <summary>
         /// Returns the first entry in list order with the given tariff, or null if none has it or
         /// the list is empty.
         /// </summary>
         private static TPO.Data.CData FindByTarifID(List<TPO.Data.CData> list, int tarifID)
        {
            for (int i = 0; i < list.Count; i++)
                if (list[i].TariffID == tarifID)
                    return list[i];
            return null;
        }
        /// <summary>
        /// Inclusive range test: a channel equal to minMC or maxMC matches.
        /// </summary>
        static bool FindMCIDbyInterval(TPO.Data.CData entity)
        {
            return entity.MCID >= minMC && entity.MCID <= maxMC;
        }
        /// <summary>
        /// Writes the from and to entries as ints at byte offsets 48 and 52 of the structure, and
        /// numbval as a ushort at both 56 and 58, then sets Selector to 2. The offsets depend on
        /// the exact layout of SelAccessParams. numbval keeps only its low 16 bits, so 70000
        /// becomes 4464.
        /// </summary>
        unsafe private static void SetSelectParam(SelAccessParams* selParams_p, int fromEntry, int toEntry, int numbval)
        {
            byte* p = (byte*)selParams_p;
            *(int*)(p + 48) = fromEntry;
            *(int*)(p + 52) = toEntry;
            ushort nv = (ushort)numbval;
            *(ushort*)(p + 56) = nv;
            *(ushort*)(p + 58) = nv;
            (*selParams_p).Selector = 2;
        }
        /// <summary>
        /// Maps the codes 1 to 4 to 0, 16, 8 and 4. Any other code, including 0 and negative
        /// values, maps to 1.
        /// </summary>
        private static uint GetDLMSState(int stat)
        {
            switch (stat)
            {
                case 1: return 0;
                case 2: return 16;
                case 3: return 8;
                case 4: return 4;
                default: return 1;

            }
        }
    }
}
