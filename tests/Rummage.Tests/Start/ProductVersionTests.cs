using System;
using System.Diagnostics;
using Lanteno.Rummage;
using Xunit;

namespace Rummage.Tests.Start
{
    public class ProductVersionTests
    {
        /// <summary>
        /// The update check and the statistics post read Rummage.exe's product version as a
        /// Version.
        /// </summary>
        [Fact]
        public void RummageExeProductVersionIsAVersion()
        {
            string productVersion = FileVersionInfo.GetVersionInfo(typeof(RummageBootstrapper).Assembly.Location).ProductVersion;

            Assert.True(Version.TryParse(productVersion, out Version version), productVersion);
        }
    }
}
