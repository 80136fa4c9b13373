using System;
using System.Collections.Generic;

namespace v1
{
    public unsafe partial class Data_v1
    {
        /// <summary>
        /// Opens a session only if none is open, as GetPAVERDataInfo does; the host closes it.
        /// </summary>
        internal static void OpenSes(SESSION Session, bool* IsOpenSes)
        {
            if (!*IsOpenSes)
            {
                ce308.Prot.dll.OpenSesWhithIdentif(Session, true);
                *IsOpenSes = true;
            }
        }
        /// <summary>
        /// Reads the averaging interval (minutes, hexadecimal) into taver; with close, closes the
        /// session and leaves *IsOpenSes false.
        /// </summary>
        private void ReadTaver(SESSION Session, bool* IsOpenSes, bool close)
        {
            OpenSes(Session, IsOpenSes);
            ce308.Prot.dll.Read("TAVER(1)");
            taver = int.Parse(ce308.Prot.dll.valuesArr[0], System.Globalization.NumberStyles.HexNumber);
            if (close)
            {
                ce308.Prot.dll.CloseSes();
                *IsOpenSes = false;
            }
        }
        /// <summary>
        /// Moves out of rest the records that match the search keys stored last.
        /// </summary>
        private static List<T> TakeGroup<T>(List<T> rest, Predicate<T> match)
        {
            List<T> group = rest.FindAll(match);
            rest.RemoveAll(match);
            return group;
        }
        /// <summary>
        /// Gives each record of group the reply value at its tariff's position, counted from
        /// firstTarif; a tariff beyond the reply stays without value.
        /// </summary>
        private void SetValuesByTarif(List<TPO.Data.CData> group, int firstTarif, DateTime DTcurr, int cntInLST, bool isByDate, void* pProcessCallBack)
        {
            for (int i = 0; i < ce308.Prot.dll.valuesArr.Count; i++)
            {
                TPO.Data.CData data = FindByTarifID(group, firstTarif + i);
                if (data != null)
                    SetValueToDayData(ce308.Prot.dll.valuesArr[i], data, DTcurr, cntInLST, isByDate, pProcessCallBack);
            }
        }
        /// <summary>
        /// One read of cmd for each channel that has records (c = MCID - 1099); every record gets dt.
        /// </summary>
        private void ReadByChannel(List<TPO.Data.CData> datas, string cmd, int firstTarif, DateTime dt, void* pProcessCallBack)
        {
            List<TPO.Data.CData> rest = new List<TPO.Data.CData>(datas);
            while (rest.Count > 0)
            {
                minMC = maxMC = rest[0].MCID;
                List<TPO.Data.CData> group = TakeGroup(rest, FindMCIDbyInterval);
                ce308.Prot.dll.Read(string.Format(cmd, minMC - 1099));
                SetValuesByTarif(group, firstTarif, dt, 0, false, pProcessCallBack);
            }
        }
        /// <summary>
        /// Current energy by tariff (ET0PE), stamped with the meter clock.
        /// </summary>
        public void GetCurrFixByMask(SESSION Session, List<TPO.Data.CData> datas, void* pProcessCallBack, bool* IsOpenSes)
        {
            OpenSes(Session, IsOpenSes);
            ReadByChannel(datas, "ET0PE({0})", 1200, GetCurrentDTTime(Session), pProcessCallBack);
        }
        /// <summary>
        /// Maximum demand by tariff (MAXPE), stamped with the start of the current calendar month.
        /// </summary>
        public void GetMaxData(SESSION Session, List<TPO.Data.CData> datas, void* pProcessCallBack, bool* IsOpenSes)
        {
            OpenSes(Session, IsOpenSes);
            ReadByChannel(datas, "MAXPE({0})", 1320, GetCurrentMonthMax(GetCurrentDTTime(Session), 0), pProcessCallBack);
        }
        /// <summary>
        /// Reads the moments of entries 1 (newest) to depth of list LSTnn, maps each requested time
        /// to its calendar period (kind 0 day, 1 month, 2 year) and reads the newest entry holding
        /// that moment once for all tariffs. A time that no entry holds stays without value.
        /// </summary>
        public void GetDayDataXXMask(SESSION Session, int list, bool isByDate, int depth, List<TPO.Data.CData> datas, void* pProcessCallBack, bool* IsOpenSes, int kind)
        {
            OpenSes(Session, IsOpenSes);
            List<DateTime> dtList = new List<DateTime>(depth);
            for (int i = 1; i <= depth; i++)
                dtList.Add(GetLSTValue(list, i));

            List<TPO.Data.CData> rest = new List<TPO.Data.CData>(datas);
            while (rest.Count > 0)
            {
                minMC = rest[0].MCID;
                dtFind = rest[0].DT;
                List<TPO.Data.CData> group = TakeGroup(rest, FindByDT_MCID);
                DateTime dt = kind == 0 ? GetCurrentDate(dtFind) : kind == 1 ? GetCurrentMonth(dtFind, 0) : GetCurrentYear(dtFind, 31);
                List<int> indexes = GetIndexes(dtList, dt);
                if (indexes.Count == 0) continue;

                ce308.Prot.dll.Read(string.Format("{0}({1}.{2})", new string[] { "ENDPE", "ENMPE", "ENYPE" }[kind], minMC - 1099, indexes[0] + 1));
                SetValuesByTarif(group, 1200, dt, indexes[0] + 1, isByDate, pProcessCallBack);
            }
        }
        /// <summary>
        /// Month archive by index (the int at byte 40): the entry's moment from LST02 becomes the
        /// record's time, the values come from ENMPE.
        /// </summary>
        public void GetMonthDateFix40(SESSION Session, List<TPO.Data.CData40> datas, void* pProcessCallBack, bool* IsOpenSes)
        {
            OpenSes(Session, IsOpenSes);
            List<TPO.Data.CData40> rest = new List<TPO.Data.CData40>(datas);
            while (rest.Count > 0)
            {
                minMC = rest[0].MCID;
                maxMC = *((int*)rest[0].pdata + 10);
                List<TPO.Data.CData40> group = TakeGroup(rest, FindBy_MCID_Index40);
                DateTime dt = GetLSTValue(2, maxMC);
                ce308.Prot.dll.Read(string.Format("ENMPE({0}.{1})", minMC - 1099, maxMC));
                for (int i = 0; i < ce308.Prot.dll.valuesArr.Count; i++)
                {
                    tarifFind = 1200 + i;
                    TPO.Data.CData40 data = group.Find(FindBy_MCID_Index_Tarif40);
                    if (data != null)
                        SetValueToDayData40(ce308.Prot.dll.valuesArr[i], data, dt, maxMC, false, pProcessCallBack);
                }
            }
        }
        /// <summary>
        /// Stores d as the record's value and marks it read; unless isByDate, its time becomes DTcurr.
        /// </summary>
        private void SetValueToDayData(double d, TPO.Data.CData data,
            DateTime DTcurr, int cntInLST, bool isByDate, void* pProcessCallBack)
        {
            data.Value = d;
            data.State = 0;
            if (!isByDate) data.DT = DTcurr;
        }
        private void SetValueToDayData40(double d, TPO.Data.CData40 data,
            DateTime DTcurr, int cntInLST, bool isByDate, void* pProcessCallBack)
        {
            this.SetValueToDayData(d, data, DTcurr, cntInLST, isByDate, pProcessCallBack);
        }
        /// <summary>
        /// Group, code and decimals of the channel that raised the call (the DataMC given as sender).
        /// </summary>
        public void GetProfMCInfo(object sender, SESSION Session, bool* IsOpenSes, MC_INFO* pDesc)
        {
            TPO.Data.DataMC mc = (TPO.Data.DataMC)sender;
            pDesc->Group = mc.Group;
            pDesc->Code = mc.Code;
            pDesc->Dec = mc.Dec;
        }
        public void GetProfData(SESSION Session, List<TPO.Data.CData> datas, void* pProcessCallBack, bool* IsOpenSes)
        {
            ReadProfDays(Session, datas, "GRAPE({0:dd.MM.yy}.{1})", pProcessCallBack, IsOpenSes);
        }
        public void GetProf25Data(SESSION Session, List<TPO.Data.CData> datas, void* pProcessCallBack, bool* IsOpenSes)
        {
            ReadProfDays(Session, datas, "GRP25({0:dd.MM.yy}.{1})", pProcessCallBack, IsOpenSes);
        }
        public void GetPOWEPData(SESSION Session, List<TPO.Data.CData> datas, void* pProcessCallBack, bool* IsOpenSes)
        {
            ReadProfDays(Session, datas, "POWEP({0:dd.MM.yy})", pProcessCallBack, IsOpenSes);
        }
        /// <summary>
        /// One read of cmd for each channel (c = MCID - 7910) and day; the reply holds one value for
        /// each interval of taver minutes, the first ending at 00:00 + taver. A record stamped 00:00
        /// belongs to the day that it closes. Each record keeps its time and gets the value of the
        /// interval that ends then; an interval beyond the reply stays without value.
        /// </summary>
        private void ReadProfDays(SESSION Session, List<TPO.Data.CData> datas, string cmd, void* pProcessCallBack, bool* IsOpenSes)
        {
            ReadTaver(Session, IsOpenSes, false);
            List<TPO.Data.CData> rest = new List<TPO.Data.CData>(datas);
            while (rest.Count > 0)
            {
                minMC = rest[0].MCID;
                dtFind = GetCurrentDate(rest[0].DT - new TimeSpan(0, 0, 1, 0));
                List<TPO.Data.CData> group = TakeGroup(rest, FindByProfilDT_MCID);
                ce308.Prot.dll.Read(string.Format(cmd, dtFind, minMC - 7910));
                for (int i = 0; i < group.Count; i++)
                {
                    int n = ((int)(group[i].DT - dtFind).TotalMinutes - 1) / taver;
                    if (n < ce308.Prot.dll.valuesArr.Count)
                        SetValueToDayData(ce308.Prot.dll.valuesArr[n], group[i], group[i].DT, n, true, pProcessCallBack);
                }
            }
        }
        /// <summary>
        /// Index 1 is the latest interval completed by the meter clock: each record is stamped with
        /// its end, then read through GetPOWEPData.
        /// </summary>
        public void GetPAVERData40(SESSION Session, List<TPO.Data.CData40> datas, void* pProcessCallBack, bool* IsOpenSes)
        {
            ReadTaver(Session, IsOpenSes, false);
            DateTime now = GetCurrentDTTime(Session);
            DateTime dt = GetCurrentDate(now).AddMinutes((int)now.TimeOfDay.TotalMinutes / taver * taver);
            List<TPO.Data.CData> data = new List<TPO.Data.CData>(0);
            for (int i = 0; i < datas.Count; i++)
            {
                datas[i].DT = dt;
                data.Add(new TPO.Data.CData((DATA*)datas[i].pdata));
            }
            GetPOWEPData(Session, data, pProcessCallBack, IsOpenSes);
        }
    }
}
