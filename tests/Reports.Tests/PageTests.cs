/*
 * Checks that the public pages and the admin-only pages render their headings, and that the sample
 * grids on the scale settings and test pages show their header and row cells.
 */
using Xunit;

namespace Reports.Tests
{
    public class PageTests
    {
        [Fact]
        public void EachPageOpensAndTheSampleGridsShowTheirRows()
        {
            // One admin session serves the restricted pages, while the privacy and terms pages are
            // fetched through fresh sessions that never sign in, so those two must render for
            // anonymous visitors.
            var admin = Site.Admin();
            Assert.Contains("<h2>Privacy</h2>", new Site().Get("/Privacy"));
            Assert.Contains("<h2>Terms</h2>", new Site().Get("/Terms"));
            Assert.Contains("<h2>System documentation</h2>", admin.Get("/SystemDocumentation"));
            Assert.Contains("<h2>Stored procedure parameters</h2>", admin.Get("/StoredProcedureParameter"));
            Assert.Contains("id=\"SharedMessageBox\"", admin.Get("/Common/SharedMessageBox"));
            var scale = admin.Get("/ScaleSettings");
            Assert.Contains("<th>Maximum Speed</th>", scale);
            Assert.Contains("<td>Kwasaki</td>", scale);
            Assert.Contains("<td>Chuck Norris</td>", scale);
            var pivot = admin.Get("/Test");
            Assert.Contains("<th>Value1</th>", pivot);
            Assert.Contains("<td>Aaa</td>", pivot);
            Assert.Contains("<td>Bbb</td>", pivot);
        }
    }
}
