/*
 * Checks syncing tax rates in DPOR to shop tax classes and rates. Push mode creates a class and a
 * rate and writes the rate id and class slug back, while mode 2 links rows without a web id to
 * shop rates of the same name.
 */
using System;
using System.Linq;
using Xunit;

namespace CalroTec.COM.Tests
{
    public class TaxTests
    {
        [Fact]
        public void Push_adds_class_and_rate_writes_them_back_and_adds_no_second_rate()
        {
            using var rig = new Rig();
            rig.Sql("INSERT INTO DPOR VALUES ('PDV25','PDV 25%',25,0,0,'')");

            Assert.Equal(1, rig.Com.SinkTaxCOM(1, "PDV25"));
            // A second push of the same code must not add a second class or rate.
            Assert.Equal(1, rig.Com.SinkTaxCOM(1, "PDV25"));

            var taxClass = rig.Get("taxes/classes").AsArray().Single();
            Assert.Equal("PDV25", (string)taxClass["name"]);
            var rate = rig.Get("taxes").AsArray().Single();
            // The rate takes the code as its name, country HR and the new class's slug, and it is
            // both compound and applied to shipping.
            Assert.Equal(new[] { "PDV25", "25", "HR", (string)taxClass["slug"] }, new[] { (string)rate["name"], (string)rate["rate"], (string)rate["country"], (string)rate["class"] });
            Assert.True((bool)rate["compound"] && (bool)rate["shipping"]);
            var row = rig.Sql("SELECT DPOR_WEBID, DPOR_WEBSLUG FROM DPOR").Single();
            Assert.Equal(new object[] { (long)rate["id"], (string)taxClass["slug"] }, row.Values);

            // After the written-back id and slug are cleared, a push must find the existing rate
            // and class and restore the same values without creating new ones.
            rig.Sql("UPDATE DPOR SET DPOR_WEBID = 0, DPOR_WEBSLUG = ''");
            Assert.Equal(1, rig.Com.SinkTaxCOM(1, "PDV25"));
            Assert.Equal(row.Values, rig.Sql("SELECT DPOR_WEBID, DPOR_WEBSLUG FROM DPOR").Single().Values);
        }

        [Fact]
        public void Link_gives_an_unlinked_row_the_id_of_the_rate_named_like_it()
        {
            using var rig = new Rig();
            rig.Post("taxes", """{"name":"PDV5","rate":"5"}""");
            long id = (long)rig.Post("taxes", """{"name":"PDV13","rate":"13"}""")["id"];
            // The row has web id 0, so linking matches it to the shop rate named PDV13 and not to
            // PDV5.
            rig.Sql("INSERT INTO DPOR VALUES ('PDV13','PDV 13%',13,0,0,'')");

            Assert.Equal(1, rig.Com.SinkTaxCOM(2, ""));

            Assert.Equal(id, rig.Sql("SELECT DPOR_WEBID FROM DPOR").Single()["DPOR_WEBID"]);
        }
    }
}
