// Stand-in for the workflow engine's documents (Beldevo.Workflow.Document): document items that
// hold data, the product document whose slots are made ready one by one, and the data of the
// screening work (TIFF pages with their plates).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Beldevo.Workflow.Document
{
    public interface IProperties
    {
    }

    public interface IDocItem
    {
        void Destroy();

        bool Invalid { get; }

        object ItemData { get; }

        Type ItemType { get; }

        IDocItem Latest();

        bool Outdated { get; }

        IDocItem Product { get; }

        IProperties Tags { get; }
    }

    /// <summary>Data that a document item holds.</summary>
    public interface IDocData
    {
        Type DataType { get; }

        void Destroy();

        bool Invalid { get; }

        bool Outdated { get; }

        object Stamp { get; }
    }

    /// <summary>A product document: numbered slots, each made ready with an item, then completed.</summary>
    public interface IDocAdapter2
    {
        bool IsReady(int slot);

        void Ready(int slot, IDocItem item);

        void Complete();
    }

    /// <summary>Keeps which slots are ready; nothing here reads the items or the finished product back.</summary>
    [Serializable]
    public class DefaultDocAdapter : IDocAdapter2
    {
        readonly HashSet<int> slots = new HashSet<int>();

        public static IDocAdapter2 Activate(string name)
        {
            return new DefaultDocAdapter();
        }

        public bool IsReady(int slot)
        {
            lock (slots) return slots.Contains(slot);
        }

        public void Ready(int slot, IDocItem item)
        {
            lock (slots) slots.Add(slot);
        }

        public void Complete()
        {
        }
    }

    public static class DefaultDocAdapterAct
    {
        /// <summary>A new product document of that name; tags are the properties it starts with (none here).</summary>
        public static IDocAdapter2 Activate(string name, IProperties tags)
        {
            return DefaultDocAdapter.Activate(name);
        }
    }

    /// <summary>A document item that holds data.</summary>
    [Serializable]
    public class ProductItem : IDocItem
    {
        public ProductItem(object data)
        {
            ItemData = data;
        }

        public void Destroy()
        {
            var data = ItemData as IDocData;
            if (data != null)
                data.Destroy();
        }

        public bool Invalid
        {
            get { var data = ItemData as IDocData; return data != null && data.Invalid; }
        }

        public object ItemData { get; private set; }

        public Type ItemType
        {
            get { var data = ItemData as IDocData; return data != null ? data.DataType : ItemData == null ? typeof(object) : ItemData.GetType(); }
        }

        public IDocItem Latest()
        {
            return this;
        }

        public bool Outdated
        {
            get { var data = ItemData as IDocData; return data != null && data.Outdated; }
        }

        public IDocItem Product
        {
            get { return this; }
        }

        public IProperties Tags
        {
            get { return null; }
        }
    }

    public static class ProductItemAct
    {
        public static IDocItem Activate(object data)
        {
            return new ProductItem(data);
        }
    }

    /// <summary>The item put in a slot that has no result.</summary>
    public static class BlankItem
    {
        public static readonly IDocItem Blank = new ProductItem(null);
    }

    [Serializable]
    public class PlateFile
    {
        public string Color { get; set; }

        public string PathName { get; set; }
    }

    [Serializable]
    public class ImageProperty
    {
        public int BitPC { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public float ResX { get; set; }
        public float ResY { get; set; }
    }

    /// <summary>A rasterised page: one plate (bitmap file) for each colour.</summary>
    public interface ITiffPage
    {
    }

    [Serializable]
    public class TiffPage : ITiffPage
    {
        readonly List<PlateFile> plates = new List<PlateFile>();

        public string SourceFile { get; set; }

        public int PageNo { get; set; }

        public ImageProperty Property { get; set; }

        public void AddPlate(PlateFile plate)
        {
            lock (plates) plates.Add(plate);
        }

        public string[] Colors
        {
            get { lock (plates) return plates.Select(o => o.Color).ToArray(); }
        }
    }
}
