// Stand-in for the host metering program's data library: the native records that the host hands
// the plug-in and the TPO catalogue classes, with only the members that the plug-in and the
// example host use. It is not the host program.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

/// <summary>A meter session of the host, passed by value; nothing in it is read.</summary>
public struct SESSION { }

/// <summary>One requested value in native memory; a 40-style record carries its archive index at byte 40.</summary>
[StructLayout(LayoutKind.Explicit, Size = 48)]
public struct DATA
{
    [FieldOffset(0)] public int MCID;
    [FieldOffset(4)] public int TariffID;
    [FieldOffset(8)] public long DT; // ticks
    [FieldOffset(16)] public double Value;
    [FieldOffset(24)] public int State; // 1 = no value, as the host hands it; 0 = read
    [FieldOffset(40)] public int Index;
}

public struct DATA_INFO
{
    public int IntervalPerDay;
    public ushort Intervals;
    public int ValueType;
}

public struct MC_INFO
{
    public int Group;
    public int Code;
    public int Dec;
}

/// <summary>DLMS selective access; bytes 48 to 59 hold the entry range and counts that the plug-in writes.</summary>
[StructLayout(LayoutKind.Explicit, Size = 60)]
public struct SelAccessParams
{
    [FieldOffset(0)] public int Selector;
}

namespace TPO
{
    public enum SectionType { DATA }

    /// <summary>The host's catalogue tree: its sections, each with the data sets filed under its index.</summary>
    public class Section
    {
        public List<int> Captions = new List<int>();
        public List<List<Data.DataItem>> Items = new List<List<Data.DataItem>>();

        public void AddTreeItem(int captID, bool expanded, int parentIndex, SectionType type)
        {
            Captions.Add(captID);
            Items.Add(new List<Data.DataItem>());
        }

        public void AddItem(Data.DataItem item, int parentIndex)
        {
            Items[parentIndex].Add(item);
        }
    }

    public static class Tools
    {
        /// <summary>A meter value, '.' as separator whatever the culture.</summary>
        public static double ToDouble(string value)
        {
            return double.Parse(value, CultureInfo.InvariantCulture);
        }
    }
}

namespace TPO.Data
{
    public unsafe delegate void GetDataItemEventHandler(SESSION Session, List<CData> datas, void* pProcessCallBack, bool* IsOpenSes);
    public unsafe delegate void GetDataItem40EventHandler(SESSION Session, List<CData40> datas, void* pProcessCallBack, bool* IsOpenSes);
    public unsafe delegate void GetDataInfoEventHandler(SESSION Session, DATA_INFO* pDataInfo, bool* IsOpenSes);
    public unsafe delegate void GetMCInfoEventHandler(object sender, SESSION Session, bool* IsOpenSes, MC_INFO* pDesc);
    public delegate uint GetDataLastIndexEventHandler();

    public class DataSection
    {
        public List<DataItem> Items = new List<DataItem>();

        public void AddItem(DataItem item)
        {
            Items.Add(item);
        }
    }

    public class DataItem
    {
        public int ID;
        public List<int> Tarifs = new List<int>();
        public List<DataMC> MCList = new List<DataMC>();
        public GetDataItemEventHandler OnGetData;
        public GetDataItem40EventHandler OnGetData40;
        public GetDataInfoEventHandler OnGetDataInfo;
        public GetDataLastIndexEventHandler OnGetDataLastIndex;

        public DataItem(int id, int captID, bool visible)
        {
            ID = id;
        }

        /// <summary>What the host shows of the set; the stand-in keeps none of it.</summary>
        public void InitDataItem(bool flag1, bool flag2, sbyte valueType, byte periodType, int interval) { }

        public void AddTarif(int tarifID)
        {
            Tarifs.Add(tarifID);
        }

        public void AddMC(DataMC mc)
        {
            MCList.Add(mc);
        }
    }

    public class DataMC
    {
        public int ID, Group, Code, Dec;
        public GetMCInfoEventHandler OnGetMCInfo;

        public DataMC(int id, int group, int code, int dec, bool flag)
        {
            ID = id;
            Group = group;
            Code = code;
            Dec = dec;
        }
    }

    /// <summary>A requested value, over the host's DATA record.</summary>
    public unsafe class CData
    {
        public void* pdata;

        public CData(DATA* p)
        {
            pdata = p;
        }

        DATA* Rec => (DATA*)pdata;
        public int MCID { get => Rec->MCID; set => Rec->MCID = value; }
        public int TariffID { get => Rec->TariffID; set => Rec->TariffID = value; }
        public DateTime DT { get => new DateTime(Rec->DT); set => Rec->DT = value.Ticks; }
        public double Value { get => Rec->Value; set => Rec->Value = value; }
        public int State { get => Rec->State; set => Rec->State = value; }
    }

    /// <summary>A requested archive value by index (the int at byte 40 of its record).</summary>
    public unsafe class CData40 : CData
    {
        public CData40(DATA* p) : base(p) { }
    }
}
