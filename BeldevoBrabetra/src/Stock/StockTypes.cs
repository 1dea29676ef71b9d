using System.Runtime.Serialization;
using Beldevo.Collections;

namespace Beldevo.Brabetra.Stock
{
    /// <summary>
    /// Finds the resolver of a resource type (Resource.Type).
    /// </summary>
    public interface IResResolverFinder : IKeyedPackager<int, IResResolver>
    {
    }

    /// <summary>
    /// The detail of a resource that keeps nothing in its Tag.
    /// </summary>
    [DataContract]
    public class ResDetailNull : ResDetail
    {
    }

    /// <summary>Resource types as the imposition JTP registers its resolvers.</summary>
    public enum T_ResType
    {
        PAGE = ResTypeID.PagePDF,
        PAGEINPDF = ResTypeID.PagePDFInFile,
        /// <summary>A page of an Illustrator file.</summary>
        PAGEAI = 5,
        /// <summary>A page of an EPS file.</summary>
        PAGEEPS = 6,
        SURFACE = ResTypeID.LayoutSurface,
    }

    /// <summary>Resource types of the PDF files and pages an imposition writes.</summary>
    public enum PageFileType
    {
        /// <summary>The one page of a separated surface PDF.</summary>
        HighRes = ResTypeID.PagePDF,
        /// <summary>A page of the imposed PDF.</summary>
        ImpoPage = ResTypeID.PagePDFInFile,
        /// <summary>The imposed PDF file.</summary>
        Impo = ResTypeID.FilePDF,
    }

    /// <summary>Resource types of the layout work.</summary>
    public enum WorkResource
    {
        Surface = ResTypeID.LayoutSurface,
    }

    /// <summary>PagePDFInfo.SubPageType: what an imposed page stands for (0: an ordinary page).</summary>
    public enum SubPageType
    {
        /// <summary>The whole surface of a sheet.</summary>
        Surface = 1,
        /// <summary>One separation of a surface.</summary>
        Separate = 2,
    }

    /// <summary>PagePDFInfo.ColorMode.</summary>
    public enum PDFPageColorMode
    {
        Gray = 0,
        Color = 1,
    }
}
