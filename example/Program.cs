// The example host: does the host program's part for the plug-in, and no more.
using System;
using System.Collections.Generic;
using System.Globalization;
using v1;

unsafe static class Program
{
    static int Main(string[] args)
    {
        // Without arguments the host prints its usage and exits with 2; a failed run gives 1 and
        // success 0.
        if (args.Length == 0)
        {
            Console.WriteLine("usage: Example.exe <memory file> [data set id [yyyy-MM-dd ...]]");
            return 2;
        }
        try
        {
            // The memory file must be set before any handler opens a session, since opening a
            // session loads the meter's lines from it.
            ce308.Prot.dll.MemoryFile = args[0];
            Data_v1 plugin = new Data_v1();
            if (args.Length == 1)
            {
                // With only the memory file given, the catalogue is listed: each section's
                // caption, then every data set filed under that section's index with its channel
                // IDs and tariffs.
                for (int s = 0; s < plugin.data_tree.Captions.Count; s++)
                {
                    Console.WriteLine("section {0}", plugin.data_tree.Captions[s]);
                    foreach (TPO.Data.DataItem it in plugin.data_tree.Items[s])
                        Console.WriteLine("  data set {0}: channels {1}; tariffs {2}", it.ID,
                            string.Join(",", it.MCList.ConvertAll(mc => mc.ID)), string.Join(",", it.Tarifs));
                }
                return 0;
            }

            TPO.Data.DataItem item = plugin.data_section.Items.Find(it => it.ID.ToString() == args[1]);
            if (item == null) throw new ArgumentException("unknown data set " + args[1]);
            SESSION session = new SESSION();
            // One flag is shared by every handler call: a handler opens a session only while it is
            // false, and a session left open is closed once, after the reads.
            bool open = false;
            int interval = 0;
            if (item.OnGetDataInfo != null)
            {
                DATA_INFO info;
                item.OnGetDataInfo(session, &info, &open);
                interval = info.Intervals;
                Console.WriteLine("data info: {0} per day, intervals of {1} min, value type {2}", info.IntervalPerDay, info.Intervals, info.ValueType);
            }
            foreach (TPO.Data.DataMC mc in item.MCList)
                if (mc.OnGetMCInfo != null)
                {
                    MC_INFO desc;
                    mc.OnGetMCInfo(mc, session, &open, &desc);
                    Console.WriteLine("channel {0}: group {1}, code {2}, decimals {3}", mc.ID, desc.Group, desc.Code, desc.Dec);
                }

            // One record a channel, tariff and time (each interval of a day where the set has data
            // info), or, without a date, a channel and tariff for each index or one in all.
            bool by40 = args.Length == 2 && item.OnGetData40 != null;
            List<DateTime> times = new List<DateTime>();
            List<int> indexes = new List<int>();
            for (int a = 2; a < args.Length; a++)
            {
                DateTime day = DateTime.Parse(args[a], CultureInfo.InvariantCulture);
                // Without data info a date gives one record at midnight. With 30-minute intervals
                // k runs from 1 to 1440 / 30 = 48, giving times 00:30 to 00:00 of the next day,
                // each the end of its interval.
                if (interval == 0) times.Add(day);
                for (int k = 1; interval > 0 && k <= 1440 / interval; k++) times.Add(day.AddMinutes(k * interval));
            }
            // Indexes 1 to the set's last index are asked for only when no date is given and the
            // set reads by index.
            for (int i = 1; by40 && i <= item.OnGetDataLastIndex(); i++) indexes.Add(i);
            if (times.Count == 0) times.Add(new DateTime());
            if (indexes.Count == 0) indexes.Add(0);

            // Every time, index, channel and tariff combine: 48 times, 2 channels and 3 tariffs
            // give 288 records, each with State 1 until a handler reads its value.
            List<DATA> recs = new List<DATA>();
            foreach (DateTime dt in times)
                foreach (int index in indexes)
                    foreach (TPO.Data.DataMC mc in item.MCList)
                        foreach (int tarif in item.Tarifs)
                            recs.Add(new DATA { MCID = mc.ID, TariffID = tarif, DT = dt.Ticks, State = 1, Index = index });
            DATA[] data = recs.ToArray();
            // Pinning keeps the array in place while the wrappers hold pointers into it, so the
            // handlers' writes land in data, which is printed afterwards.
            fixed (DATA* p = data)
            {
                if (by40)
                {
                    List<TPO.Data.CData40> datas = new List<TPO.Data.CData40>();
                    for (int i = 0; i < data.Length; i++) datas.Add(new TPO.Data.CData40(p + i));
                    item.OnGetData40(session, datas, null, &open);
                }
                else
                {
                    List<TPO.Data.CData> datas = new List<TPO.Data.CData>();
                    for (int i = 0; i < data.Length; i++) datas.Add(new TPO.Data.CData(p + i));
                    item.OnGetData(session, datas, null, &open);
                }
            }
            if (open) ce308.Prot.dll.CloseSes();

            foreach (DATA r in data)
                Console.WriteLine("{0} {1} {2:yyyy-MM-dd HH:mm:ss} {3}", r.MCID, r.TariffID, new DateTime(r.DT),
                    r.State == 0 ? r.Value.ToString(CultureInfo.InvariantCulture) : "no value");
            return 0;
        }
        catch (Exception e)
        {
            // An unknown set, an unparsable date or a command the meter does not answer all end
            // here with exit code 1.
            Console.WriteLine("error: " + e.Message);
            return 1;
        }
    }
}
