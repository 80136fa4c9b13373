/*
 * Drives the plug-in's data sets against a meter memory file and checks the records they fill.
 * Each test writes the meter's replies with Meter, builds host records with Read, calls the set's
 * handler, then checks value, state and time with Has. Channel and tariff IDs fix the command
 * argument and the reply position: MCID 1101 reads channel 2, and tariff 1201 takes reply position
 * 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using v1;
using Xunit;

// The stand-in meter and Data_v1 keep static state: every test is in this one class, run one at a time.
public unsafe class DataTests
{
    static readonly DateTime Clock = new DateTime(2021, 6, 15, 12, 30, 5);
    const string Watch = "WATCH()(12:30:05,3,15.06.21)";
    readonly Data_v1 plugin = new Data_v1();

    /// <summary>
    /// Each call writes a fresh temporary file, which a handler loads only when it opens its
    /// session, so Meter must come first.
    /// </summary>
    static void Meter(params string[] lines)
    {
        string file = Path.GetTempFileName();
        File.WriteAllLines(file, lines);
        ce308.Prot.dll.MemoryFile = file;
    }

    /// <summary>
    /// Reply(3, i =&gt; i + 0.5) gives (0.5)(1.5)(2.5), with '.' as separator.
    /// </summary>
    static string Reply(int count, Func<int, double> value)
    {
        return string.Concat(Enumerable.Range(0, count).Select(i => "(" + value(i).ToString(System.Globalization.CultureInfo.InvariantCulture) + ")"));
    }

    TPO.Data.DataItem Item(int id)
    {
        return plugin.data_section.Items.Find(i => i.ID == id);
    }

    // Records as the host hands them (no value, the index at byte 40), given to OnGetData40 or OnGetData.
    static List<TPO.Data.CData40> Read(TPO.Data.DataItem item, bool by40, params (int mc, int tarif, DateTime dt, int index)[] recs)
    {
        // Unmanaged memory does not move, so the returned wrappers still point at the filled
        // records after the call.
        DATA* p = (DATA*)Marshal.AllocHGlobal(recs.Length * sizeof(DATA));
        List<TPO.Data.CData40> datas = new List<TPO.Data.CData40>();
        for (int i = 0; i < recs.Length; i++)
        {
            p[i] = new DATA { MCID = recs[i].mc, TariffID = recs[i].tarif, DT = recs[i].dt.Ticks, State = 1, Index = recs[i].index };
            datas.Add(new TPO.Data.CData40(p + i));
        }
        bool open = false;
        if (by40) item.OnGetData40(new SESSION(), datas, null, &open);
        else item.OnGetData(new SESSION(), datas.ConvertAll(d => (TPO.Data.CData)d), null, &open);
        return datas;
    }

    static void Has(TPO.Data.CData data, double value, DateTime dt)
    {
        Assert.Equal(0, data.State);
        Assert.Equal(value, data.Value, 6);
        Assert.Equal(dt, data.DT);
    }

    [Fact]
    public void CatalogueFilesTwelveDataSetsUnderThreeSections()
    {
        Assert.Equal(new[] { 1310, 1311, 1312 }, plugin.data_tree.Captions);
        Assert.Equal(new[] { 5, 10, 12, 14, 11, 13, 15, 16 }, plugin.data_tree.Items[0].Select(i => i.ID));
        Assert.Equal(new[] { 25, 26 }, plugin.data_tree.Items[1].Select(i => i.ID));
        Assert.Equal(new[] { 20, 21 }, plugin.data_tree.Items[2].Select(i => i.ID));
        Assert.Equal(12, plugin.data_section.Items.Count);
    }

    [Fact]
    public void MeterClockIsReadFromWatchOrFromTheDlmsClockObject()
    {
        Meter(Watch);
        ce308.Prot.dll.OpenSesWhithIdentif(new SESSION(), true);
        Assert.Equal(Clock, Data_v1.GetCurrentDTTime(new SESSION()));

        Meter("0.0.1.0.0.255(2022-01-31 23:59:58)");
        ce308.Prot.dll.OpenSesWhithIdentif(new SESSION(), true);
        Assert.Equal(new DateTime(2022, 1, 31, 23, 59, 58), Data_v1.GetCurrentDTTime(new SESSION()));
    }

    [Fact]
    public void ZeroDateOfAnArchiveEntryCountsAsTheFirstOfJanuary()
    {
        Meter("LST03(*)(00.00.21)");
        ce308.Prot.dll.OpenSesWhithIdentif(new SESSION(), true);
        Assert.Equal(new DateTime(2021, 1, 2), plugin.GetLSTValue(3, 5));
    }

    [Fact]
    public void IndexesListEveryPositionOfADate()
    {
        DateTime a = new DateTime(2021, 6, 1), b = new DateTime(2021, 5, 1);
        Assert.Equal(new[] { 0, 2 }, plugin.GetIndexes(new List<DateTime> { a, b, a }, a));
        Assert.Empty(plugin.GetIndexes(new List<DateTime> { a, b }, new DateTime(2021, 4, 1)));
    }

    [Fact]
    public void SaveConstToFileAppendsLinesAndSkipsAnEmptyValue()
    {
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
        plugin.SaveConstToFile(file, "");
        Assert.False(File.Exists(file));
        plugin.SaveConstToFile(file, "1E");
        plugin.SaveConstToFile(file, "2");
        Assert.Equal(new[] { "1E", "2" }, File.ReadAllLines(file));
    }

    [Fact]
    public void CurrentValuesAreTakenByTariffPositionAndStampedWithTheClock()
    {
        // Channel 1101 - 1099 = 2, and positions count from tariff 1200: 1201 takes 1.5 and 1215
        // takes 15.5, while 1216 is position 16, past the 16 values, and keeps State 1.
        Meter(Watch, "ET0PE(2)" + Reply(16, i => i + 0.5));
        var r = Read(Item(5), false, (1101, 1201, default, 0), (1101, 1215, default, 0), (1101, 1216, default, 0));
        Has(r[0], 1.5, Clock);
        Has(r[1], 15.5, Clock);
        Assert.Equal(1, r[2].State);
    }

    [Fact]
    public void FixedMomentDayArchiveStampsTheEntrysMoment()
    {
        // MCID 1100 is channel 1 and tariff 1201 is position 1. The meter answers only entry 2, so
        // 8.5 shows which entry was read, and the time becomes the date 14 June.
        Meter("LST01(1)(14.06.21)", "LST01(2)(13.06.21)", "LST01(*)(00.00.00)", "ENDPE(1.2)(7.5)(8.5)");
        var r = Read(Item(10), false, (1100, 1201, new DateTime(2021, 6, 14, 8, 0, 0), 0));
        Has(r[0], 8.5, new DateTime(2021, 6, 14));
    }

    [Fact]
    public void GivenTimeMonthArchiveReadsTheNewestEntryOfItsMonthAndKeepsTheTime()
    {
        // Entries 2 and 3 hold the same moment, and only ENMPE(3.2) (channel 3, entry 2) is
        // answered, so the newer entry is the one read; the asked time is kept.
        Meter("LST02(1)(31.05.21)", "LST02(2)(30.04.21)", "LST02(3)(30.04.21)", "LST02(*)(00.00.00)", "ENMPE(3.2)(1)(2.25)");
        DateTime asked = new DateTime(2021, 5, 20, 10, 0, 0);
        var r = Read(Item(13), false, (1102, 1201, asked, 0));
        Has(r[0], 2.25, asked);
    }

    [Fact]
    public void YearArchiveReadsJanuaryInItsOwnYearAndLeavesAnAbsentYearWithoutValue()
    {
        Meter("LST03(1)(00.00.21)", "LST03(*)(00.00.00)", "ENYPE(4.1)(9.5)");
        // No LST03 entry holds 2019, so that record is skipped and keeps State 1.
        var r = Read(Item(14), false, (1103, 1200, new DateTime(2021, 1, 20), 0), (1103, 1200, new DateTime(2019, 3, 1), 0));
        Has(r[0], 9.5, new DateTime(2021, 1, 2));
        Assert.Equal(1, r[1].State);
    }

    [Fact]
    public void MonthArchiveByIndexReadsThatEntry()
    {
        Meter("LST02(2)(30.04.21)", "ENMPE(2.2)(4.5)(5.5)");
        // The index 2 at byte 40 picks entry 2: ENMPE(2.2) for channel 1101 - 1099 = 2, and tariff
        // 1201 takes position 1, which is 5.5.
        var r = Read(plugin.createPeriodArhiv(12, 1300, 4, 4), true, (1101, 1201, default, 2));
        Has(r[0], 5.5, new DateTime(2021, 5, 1));
    }

    [Fact]
    public void MaximumDemandIsStampedWithTheStartOfTheMonth()
    {
        // MAXPE positions count from 1320, so 1320 takes 3.5 and 1322 takes 5.5; the clock's month
        // gives 1 June.
        Meter(Watch, "MAXPE(1)(3.5)(4.5)(5.5)");
        var r = Read(Item(16), false, (1100, 1320, default, 0), (1100, 1322, default, 0));
        Has(r[0], 3.5, new DateTime(2021, 6, 1));
        Has(r[1], 5.5, new DateTime(2021, 6, 1));
    }

    [Fact]
    public void ProfileDayGivesEachIntervalItsValueAcrossChannels()
    {
        // TAVER 1E is read as hexadecimal, 30 minutes. Channel 7911 answers one value and 7912
        // answers forty-eight.
        Meter("TAVER(1)(1E)", "GRAPE(15.06.21.1)(0.5)", "GRAPE(15.06.21.2)" + Reply(48, i => i));
        TPO.Data.DataItem item = Item(25);
        DATA_INFO info;
        MC_INFO desc;
        bool open = false;
        item.OnGetDataInfo(new SESSION(), &info, &open);
        item.MCList[1].OnGetMCInfo(item.MCList[1], new SESSION(), &open, &desc);
        Assert.Equal(30, info.Intervals);
        Assert.False(open);
        Assert.Equal(1, desc.Code);

        DateTime day = new DateTime(2021, 6, 15);
        // n = (minutes since midnight - 1) / 30. 00:30 gives 0 (0.5). 01:00 gives 1, past 7911's
        // single value, so it keeps State 1. 12:00 gives 23. The next day's 00:00, less a minute,
        // falls on 15 June and gives 47.
        var r = Read(item, false, (7911, 6002, day.AddMinutes(30), 0), (7911, 6002, day.AddHours(1), 0),
            (7912, 6002, day.AddHours(12), 0), (7912, 6002, day.AddDays(1), 0));
        Has(r[0], 0.5, day.AddMinutes(30));
        Assert.Equal(1, r[1].State);
        Has(r[2], 23, day.AddHours(12));
        Has(r[3], 47, day.AddDays(1));
    }

    [Fact]
    public void AveragedPowerByIndexGivesTheLatestCompletedInterval()
    {
        // TAVER F is 15 minutes. 12:30:05 rounds down to 750 minutes (12:30), and (750 - 1) / 15 =
        // 49 picks 49 * 0.25 = 12.25.
        Meter(Watch, "TAVER(1)(F)", "POWEP(15.06.21)" + Reply(50, i => i * 0.25));
        var r = Read(Item(21), true, (7930, 6002, default, 1));
        Has(r[0], 12.25, new DateTime(2021, 6, 15, 12, 30, 0));
    }

    [Fact]
    public void QualityGivesVoltageCurrentAndFrequency()
    {
        Meter(Watch, "VOLTA()(230.1)(229.8)(231.0)", "CURRE()(5.12)(4.98)(5.05)", "FREQU()(50.01)");
        // (MCID - 1330) / 3 picks the command and % 3 the position: 1331 is VOLTA position 1, 1335
        // is CURRE position 2 and 1336 is FREQU position 0.
        var r = Read(Item(20), false, (1331, 6002, default, 0), (1335, 6002, default, 0), (1336, 6002, default, 0));
        Has(r[0], 229.8, Clock);
        Has(r[1], 5.05, Clock);
        Has(r[2], 50.01, Clock);
    }
}
