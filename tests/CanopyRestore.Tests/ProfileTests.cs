/*
 * Checks that VerifyFileName joins the folder and name and appends .json when asked.
 */
using System;
using System.IO;
using Azotus;
using Xunit;

namespace CanopyRestore.Tests
{
    public class ProfileTests
    {
        [Fact]
        public void VerifyFileName_GivesTheJsonFileMainWindowLoads_AndFallsBackForNulls()
        {
            var prf = new Profile();
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            Assert.Equal(Path.Combine(appData, "Canopy.json"), prf.VerifyFileName("Canopy", appData, true));
            // A null name becomes the runtime type name Profile, and a null folder becomes
            // ApplicationData, so both expected paths share one folder.
            Assert.Equal(Path.Combine(appData, "Profile.json"), prf.VerifyFileName(null, null, true));
        }
    }
}
