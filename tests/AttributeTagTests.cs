/*
 * Checks the two-way sync of product attributes with their terms, and of product tags, between the
 * tables DWAT, DWAP and DWOZ and the shop's REST API. Each test builds a fresh Rig. Push tests
 * (mode 1) seed the tables, and pull tests (mode 2) seed the shop. Each test then calls the COM
 * method and reads both sides back. Push tests add, rename and delete one row in sequence, so each
 * step relies on the web id and slug written back by the step before.
 */
using System;
using System.Linq;
using Xunit;

namespace CalroTec.COM.Tests
{
    public class AttributeTagTests
    {
        [Fact]
        public void Attribute_push_adds_it_with_its_terms_in_bounds_then_renames_then_deletes()
        {
            using var rig = new Rig();
            rig.Sql("INSERT INTO DWAT VALUES ('BOJA','Boja',0,'',0,'',0,'',0,'','')");
            // The last column gives each term a date, and only the first term's date falls inside
            // the range passed below, so only that term should reach the shop.
            rig.Sql("INSERT INTO DWAP VALUES ('BOJA','C','Crvena','',0,'','','','','2026-12-10'),('BOJA','P','Plava','',0,'','','','','2026-11-10')");

            Assert.Equal(1, rig.Com.SinkProductAttributeCOM(1, "BOJA", "2026-12-01", "2026-12-31"));

            var attribute = rig.Sql("SELECT * FROM DWAT").Single();
            Assert.Equal("boja", attribute["DWAT_WEBSLUG"]);
            Assert.Equal("Boja", (string)rig.Get("products/attributes/" + attribute["DWAT_WEBID"])["name"]);
            var term = rig.Get("products/attributes/" + attribute["DWAT_WEBID"] + "/terms").AsArray().Single();
            Assert.Equal("Crvena", (string)term["name"]);
            // Ordering by term code puts C before P; the term outside the range keeps web id 0
            // because it was never sent.
            Assert.Equal(new object[] { (long)term["id"], 0L }, rig.Sql("SELECT DWAP_WEBID FROM DWAP ORDER BY DWAP_TERM").Select(r => r["DWAP_WEBID"]));
            Assert.Equal("crvena", rig.Sql("SELECT DWAP_WEBSLUG FROM DWAP WHERE DWAP_TERM = 'C'").Single()["DWAP_WEBSLUG"]);

            rig.Sql("UPDATE DWAT SET DWAT_NAZ = 'Boja proizvoda'");
            Assert.Equal(1, rig.Com.SinkProductAttributeCOM(1, "BOJA", "2026-12-01", "2026-12-31"));
            Assert.Equal("Boja proizvoda", (string)rig.Get("products/attributes/" + attribute["DWAT_WEBID"])["name"]);

            // Setting DWAT_AKT to 1 marks the attribute for removal, so the next push deletes it
            // from the shop and leaves the attribute list empty.
            rig.Sql("UPDATE DWAT SET DWAT_AKT = 1");
            rig.Com.SinkProductAttributeCOM(1, "BOJA", "2026-12-01", "2026-12-31");
            Assert.Empty(rig.Get("products/attributes").AsArray());
        }

        [Fact]
        public void Attribute_pull_writes_attributes_and_a_row_for_each_term()
        {
            using var rig = new Rig();
            long boja = (long)rig.Post("products/attributes", """{"name":"Boja"}""")["id"];
            // A hundred filler attributes push Velicina past the first hundred, so its XL term is
            // written only if the pull reads beyond that point.
            for (int i = 1; i <= 100; i++)
            {
                rig.Post("products/attributes", $$"""{"name":"A{{i}}"}""");
            }
            long velicina = (long)rig.Post("products/attributes", """{"name":"Velicina"}""")["id"];
            rig.Post($"products/attributes/{boja}/terms", """{"name":"Crvena"}""");
            rig.Post($"products/attributes/{velicina}/terms", """{"name":"XL"}""");

            Assert.Equal(1, rig.Com.SinkProductAttributeCOM(2));

            var attribute = rig.Sql("SELECT * FROM DWAT ORDER BY DWAT_WEBID").First();
            // A pulled attribute's code is its web id as text, and its slug is the lower-cased
            // name.
            Assert.Equal(new object[] { boja.ToString(), "Boja", "boja", boja }, new[] { attribute["DWAT_SIF"], attribute["DWAT_NAZ"], attribute["DWAT_WEBSLUG"], attribute["DWAT_WEBID"] });
            var terms = rig.Sql("SELECT DWAP_ATR, DWAP_NTERM, DWAP_TERM, DWAP_WEBSLUG FROM DWAP ORDER BY DWAP_WEBID");
            Assert.Equal(new[] { boja + "|Crvena", velicina + "|XL" }, terms.Select(t => t["DWAP_ATR"] + "|" + t["DWAP_NTERM"]));
            // XL is the second term created in the shop, so its code "2" is its term web id as
            // text.
            Assert.Equal(new object[] { "2", "xl" }, new[] { terms[1]["DWAP_TERM"], terms[1]["DWAP_WEBSLUG"] });
        }

        [Fact]
        public void Tag_push_adds_then_renames_then_deletes_outside_its_dates()
        {
            using var rig = new Rig();
            rig.Sql("INSERT INTO DWOZ VALUES ('AKCIJA','Akcija',0,'','',0,0,'','','')");

            Assert.Equal(1, rig.Com.SinkProductTagCOM(1, "AKCIJA"));
            var row = rig.Sql("SELECT * FROM DWOZ").Single();
            Assert.Equal("akcija", row["DWOZ_WEBSLUG"]);
            Assert.Equal("Akcija", (string)rig.Get("products/tags/" + row["DWOZ_WEBID"])["name"]);

            rig.Sql("UPDATE DWOZ SET DWOZ_NAZ = 'Akcija tjedna'");
            Assert.Equal(1, rig.Com.SinkProductTagCOM(1, "AKCIJA"));
            Assert.Equal("Akcija tjedna", (string)rig.Get("products/tags/" + row["DWOZ_WEBID"])["name"]);

            // VZR set to 1 with a validity window wholly in the past puts the tag out of date, so
            // the push deletes it from the shop and sets DWOZ_AKT to 1 locally.
            rig.Sql("UPDATE DWOZ SET DWOZ_VZR = 1, DWOZ_VOD = '2020-01-01', DWOZ_VDO = '2020-12-31'");
            Assert.Equal(1, rig.Com.SinkProductTagCOM(1, "AKCIJA"));
            Assert.Empty(rig.Get("products/tags").AsArray());
            Assert.Equal(1L, rig.Sql("SELECT DWOZ_AKT FROM DWOZ").Single()["DWOZ_AKT"]);
        }

        [Fact]
        public void Tag_pull_writes_every_tag()
        {
            using var rig = new Rig();
            rig.Post("products/tags", """{"name":"Novo"}""");
            rig.Post("products/tags", """{"name":"Rasprodaja"}""");

            // In mode 2 the code is not used, and an empty string pulls all tags.
            Assert.Equal(1, rig.Com.SinkProductTagCOM(2, ""));

            var rows = rig.Sql("SELECT DWOZ_SIF, DWOZ_NAZ, DWOZ_WEBSLUG, DWOZ_WEBID FROM DWOZ ORDER BY DWOZ_WEBID");
            // The second tag posted has web id 2, which also becomes its code.
            Assert.Equal(new object[] { "2", "Rasprodaja", "rasprodaja", 2L }, rows[1].Values);
            Assert.Equal(2, rows.Count);
        }
    }
}
