// Stand-in for the licence classes of Aspose.PDF, Aspose.Slides, Aspose.Page and Aspose.Imaging,
// which are not served. This stand-in has no licence to take, so SetLicense always refuses.
using System;
using System.IO;

namespace Aspose
{
    public abstract class LicenseStandIn
    {
        public void SetLicense(Stream stream)
        {
            throw new InvalidOperationException("The stand-in for " + GetType().Namespace + " takes no licence.");
        }
    }
}

namespace Aspose.Pdf
{
    public class License : LicenseStandIn
    {
    }
}

namespace Aspose.Slides
{
    public class License : LicenseStandIn
    {
    }
}

namespace Aspose.Page
{
    public class License : LicenseStandIn
    {
    }
}

namespace Aspose.Imaging
{
    public class License : LicenseStandIn
    {
    }
}
