using System;
using System.Collections.Generic;

namespace v1
{
    /// <summary>
    /// Power quality data set: the three phase voltages, the three phase currents and the frequency.
    /// </summary>
    unsafe class ReadDataQual
    {
        private static readonly string[] commands = new string[] { "VOLTA()", "CURRE()", "FREQU()" };

        /// <summary>
        /// One tariff 6002 and seven channels from 1330: voltages of phases 1 to 3, currents of
        /// phases 1 to 3, then the frequency; filled by GetQualData.
        /// </summary>
        public TPO.Data.DataItem createQual208(int id)
        {
            TPO.Data.DataItem item = new TPO.Data.DataItem(id, 1308, true);
            item.InitDataItem(true, false, 4, 6, 1);

            item.AddTarif(6002);
            for (int i = 0; i < 7; i++)
                item.AddMC(new TPO.Data.DataMC(1330 + i, 3, i + 1, 10, false));

            item.OnGetData += new TPO.Data.GetDataItemEventHandler(GetQualData);
            return item;
        }
        /// <summary>
        /// Reads VOLTA(), CURRE() and FREQU() only for the channels that have records, each value at
        /// its phase's position, and stamps every record with the meter clock.
        /// </summary>
        public void GetQualData(SESSION Session, List<TPO.Data.CData> datas, void* pProcessCallBack, bool* IsOpenSes)
        {
            Data_v1.OpenSes(Session, IsOpenSes);
            DateTime dt = Data_v1.GetCurrentDTTime(Session);
            for (int k = 0; k < commands.Length; k++)
            {
                List<TPO.Data.CData> group = datas.FindAll(d => (d.MCID - 1330) / 3 == k);
                if (group.Count == 0) continue;

                ce308.Prot.dll.Read(commands[k]);
                for (int i = 0; i < group.Count; i++)
                {
                    group[i].Value = TPO.Tools.ToDouble(ce308.Prot.dll.valuesArr[(group[i].MCID - 1330) % 3]);
                    group[i].State = 0;
                    group[i].DT = dt;
                }
            }
        }
    }
}
