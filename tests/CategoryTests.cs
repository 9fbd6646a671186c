/*
 * Checks the category sync between table DWKA and the shop. It covers pushing one category by code
 * with its parent, menu order and image, reading image paths from DIMG in the main database or a
 * separate one, and pulling every page of shop categories into DWKA twice. The parent row is
 * linked to an existing shop category through its web id, and the child names its parent only by
 * code, so the push has to resolve the parent's shop id.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Microsoft.Data.Sqlite;
using Xunit;

namespace CalroTec.COM.Tests
{
    public class CategoryTests
    {
        private const string DwkaInsert = "INSERT INTO DWKA VALUES (@p0,@p1,@p2,0,@p3,@p4,@p5,@p6,0,'','')";

        [Fact]
        public void Push_adds_under_the_parent_with_its_image_then_renames_then_deletes()
        {
            using var rig = new Rig();
            long parentId = (long)rig.Post("products/categories", """{"name":"Namjestaj","parent":0,"menu_order":0}""")["id"];
            rig.Sql(DwkaInsert, "P", "Namjestaj", "", "", 0, "namjestaj", parentId);
            rig.Sql(DwkaInsert, "A1", "Stolovi", "P", "a1", 3, "", 0);
            // A1 has two image rows at positions 1 and 2; the asserts show the position 2 file is
            // used, and its extension carries into the uploaded path.
            rig.Sql("INSERT INTO DIMG VALUES ('DWKA:A1',1,'C:\\slike\\a1.png'),('DWKA:A1',2,'C:\\slike\\a1.jpg')");

            // An unknown code returns 0 and adds nothing to the shop.
            Assert.Equal(0, rig.Com.SinkProductCategoryCOM(1, "NEMA"));
            Assert.Single(rig.Get("products/categories").AsArray());
            Assert.Equal(1, rig.Com.SinkProductCategoryCOM(1, "A1"));

            var row = rig.Sql("SELECT * FROM DWKA WHERE DWKA_SIF = 'A1'").Single();
            var category = rig.Get("products/categories/" + row["DWKA_WEBID"]);
            Assert.Equal("Stolovi", (string)category["name"]);
            Assert.Equal(parentId, (long)category["parent"]);
            Assert.Equal(3, (int)category["menu_order"]);
            Assert.Equal("C:\\slike\\a1.jpg", (string)category["image"]["name"]);
            // The image src is built from the shop URL, a folder named by the category code, and
            // the code plus the source file's extension.
            Assert.Equal(rig.Com.WooCommerce_RestApi_Url + "/wp-content/uploads/selmero/category/A1/A1.jpg", (string)category["image"]["src"]);
            Assert.Equal("stolovi", row["DWKA_WEBSLUG"]);

            rig.Sql("UPDATE DWKA SET DWKA_NAZ = 'Stolovi i stolice' WHERE DWKA_SIF = 'A1'");
            Assert.Equal(1, rig.Com.SinkProductCategoryCOM(1, "A1"));
            Assert.Equal("Stolovi i stolice", (string)rig.Get("products/categories/" + row["DWKA_WEBID"])["name"]);

            rig.Sql("UPDATE DWKA SET DWKA_AKT = 1 WHERE DWKA_SIF = 'A1'");
            Assert.Equal(1, rig.Com.SinkProductCategoryCOM(1, "A1"));
            // Once deleted, a lookup by the old id gets the shop's invalid-id error code instead
            // of a category.
            Assert.Equal("woocommerce_rest_invalid_id", (string)rig.Get("products/categories/" + row["DWKA_WEBID"])["code"]);

            // The shop's parent has no image.
            rig.Sql("UPDATE DWKA SET DWKA_AKT = 1 WHERE DWKA_SIF = 'P'");
            Assert.Equal(1, rig.Com.SinkProductCategoryCOM(1, "P"));
            Assert.Empty(rig.Get("products/categories").AsArray());
        }

        [Fact]
        public void Push_reads_images_from_the_DIMG_database_when_asked()
        {
            using var rig = new Rig();
            string dimg = Path.Combine(rig.Dir, "SHOPDIMG.MDB");
            // A second database built from the same schema holds only the DIMG row; passing 1 as
            // the third argument makes the push take images from it.
            rig.MakeDb(dimg);
            rig.SqlIn(dimg, "INSERT INTO DIMG VALUES ('DWKA:B2',1,'/slike/b2.png')");
            rig.Sql(DwkaInsert, "B2", "Stolice", "", "b2", 0, "", 0);

            Assert.Equal(1, rig.Com.SinkProductCategoryCOM(1, "B2", 1));

            var category = rig.Get("products/categories").AsArray().Single();
            Assert.Equal("/slike/b2.png", (string)category["image"]["name"]);
            Assert.EndsWith("/category/B2/B2.png", (string)category["image"]["src"]);
            SqliteConnection.ClearAllPools();
            // After pools are cleared, no descriptor of this process may still point at the
            // separate database, so the push must close it; reading /proc/self/fd ties this check
            // to Linux.
            Assert.DoesNotContain(dimg, Directory.GetFiles("/proc/self/fd").Select(fd => new FileInfo(fd).LinkTarget));
        }

        [Fact]
        public void Pull_reads_every_page_and_updates_on_the_second_pull()
        {
            using var rig = new Rig();
            for (int i = 1; i <= 12; i++)
            {
                // K2 gets parent 1, so its pulled DWKA_ROD is "1", and each category's menu order
                // equals its number.
                rig.Post("products/categories", $$"""{"name":"K{{i}}","parent":{{(i == 2 ? 1 : 0)}},"menu_order":{{i}}}""");
            }

            Assert.Equal(1, rig.Com.SinkProductCategoryCOM(2, ""));
            // Renaming K12 between the two pulls checks that the second pull updates the existing
            // row; the count stays at 12.
            rig.Shop(HttpMethod.Put, "products/categories/12", """{"name":"K12 novo","slug":"k12-novo"}""");
            Assert.Equal(1, rig.Com.SinkProductCategoryCOM(2, ""));

            var rows = rig.Sql("SELECT * FROM DWKA ORDER BY DWKA_WEBID");
            Assert.Equal(12, rows.Count);
            Assert.Equal(new object[] { "2", "K2", "1", 2L, "k2" }, new[] { rows[1]["DWKA_SIF"], rows[1]["DWKA_NAZ"], rows[1]["DWKA_ROD"], rows[1]["DWKA_WEBORDER"], rows[1]["DWKA_WEBSLUG"] });
            Assert.Equal(new object[] { "K12 novo", "k12-novo" }, new[] { rows[11]["DWKA_NAZ"], rows[11]["DWKA_WEBSLUG"] });
        }
    }
}
