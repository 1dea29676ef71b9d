using Beldevo.Collections;
using Beldevo.Brabetra.DB;

namespace Beldevo.Brabetra.Stock.Resolver
{
    /// <summary>
    /// The resolver finder. It knows the resource types of this library from the start; a JTP adds
    /// or replaces its own.
    /// </summary>
    public class FindResResolver : KeyedPackager<int, IResResolver>, IResResolverFinder
    {
        public FindResResolver()
        {
            AddSingleton(ResTypeID.PagePDF, new PageResolver());
            AddSingleton(ResTypeID.PagePDFInFile, new PageInPDFResolver());
            AddSingleton(ResTypeID.FilePDF, new PDFFileResolver());
            AddSingleton(ResTypeID.LayoutSurface, new SurfaceResolver());
            AddSingleton(ResTypeID.ComposerTPL, new ComposerTplResolver());
        }
    }

    /// <summary>Resolves PDF pages (PageFile).</summary>
    public class PageResolver : ResResolver, IResResolver
    {
        public IResource Wrap(Resource res)
        {
            return new PageFile(res);
        }
    }

    /// <summary>Resolves the pages of a PDF file (PageFile depending on its PDFFile).</summary>
    public class PageInPDFResolver : PageResolver
    {
    }

    public class PDFFileResolver : ResResolver, IResResolver
    {
        public IResource Wrap(Resource res)
        {
            return new PDFFile(res);
        }
    }

    public class SurfaceResolver : ResResolver, IResResolver
    {
        public IResource Wrap(Resource res)
        {
            return new Surface(res);
        }
    }

    public class ComposerTplResolver : ResResolver, IResResolver
    {
        public IResource Wrap(Resource res)
        {
            return new ComposerTpl(res);
        }
    }
}
