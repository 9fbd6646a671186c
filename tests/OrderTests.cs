/*
 * Checks reading orders from the shop within a date range, importing one order into WEBZNAR and
 * WEBPNAR with partner, article and tax lookups, and sending status and delivery changes back.
 * Order builds one fixed order with one item, one shipping line and one fee, varying only the
 * creation time, customer id and billing email. PostOrder posts that order and returns the shop's
 * id. Import tests seed PART, DART, DPOR and DCIJ first so the lookups find rows, then compare the
 * written rows column by column.
 */
using System;
using System.Linq;
using System.Net.Http;
using Xunit;

namespace CalroTec.COM.Tests
{
    public class OrderTests
    {
        /// <summary>
        /// The item is 200 net with 50 tax, shipping is 4 net with 1 tax, the fee is -10 with no
        /// tax, and the order total is 239.
        /// </summary>
        private static string Order(string date, int customerId = 0, string email = "") => $$"""
            {"status":"processing","currency":"EUR","total":"239.00","customer_id":{{customerId}},"payment_method":"bacs",
             "date_created":"{{date}}",
             "billing":{"first_name":"Ana","last_name":"Horvat","address_1":"Ilica 1","city":"Zagreb","postcode":"10000","country":"HR","email":"{{email}}"},
             "shipping":{"first_name":"Ana","last_name":"Horvat","address_1":"Ilica 1","city":"Zagreb","postcode":"10000","country":"HR"},
             "line_items":[{"id":11,"name":"Stol","sku":"STOL1","product_id":5,"quantity":2,"price":100,"total":"200.00","total_tax":"50.00","tax_class":"","taxes":[{"id":1}]}],
             "shipping_lines":[{"id":12,"method_id":"flat_rate","method_title":"Dostava","total":"4.00","total_tax":"1.00","taxes":[{"id":1}]}],
             "fee_lines":[{"id":13,"name":"Popust","total":"-10.00","total_tax":"0","taxes":[]}]}
            """;

        private static int PostOrder(Rig rig, string date = "2026-12-14T10:15:00", int customerId = 0, string email = "") =>
            (int)rig.Post("orders", Order(date, customerId, email))["id"];

        [Fact]
        public void Count_takes_every_page_and_the_last_day_and_leaves_out_the_rest()
        {
            using var rig = new Rig();
            // The orders test the range edges: one in the last second before the first day and one
            // in the first minute after the last day are excluded, while a late hour on the last
            // day counts. With 100 orders inside, the count must read past one page to reach 100 +
            // 1 = 101.
            PostOrder(rig, "2026-11-30T23:59:59");
            for (int i = 0; i < 100; i++)
            {
                PostOrder(rig, "2026-12-05T12:00:00");
            }
            PostOrder(rig, "2026-12-31T23:30:00");
            PostOrder(rig, "2027-01-01T00:00:30");

            Assert.Equal(101, rig.Com.GetOrderCountCOM("20261201", "20261231"));
        }

        [Fact]
        public void Niz_gives_one_page_of_ids_padded_with_zero()
        {
            using var rig = new Rig();
            PostOrder(rig, "2026-11-30T10:00:00");
            PostOrder(rig);
            PostOrder(rig);
            int last = PostOrder(rig);

            // Three orders fall in range; with two ids per page, page 2 holds only the highest id,
            // and the empty slot is filled with "0".
            Assert.Equal(new[] { last.ToString(), "0" }, rig.Com.GetOrderNizCOM("20261201", "20261231", 2, 2));
        }

        [Fact]
        public void Import_writes_header_and_item_shipping_and_fee_lines_once()
        {
            using var rig = new Rig();
            rig.Sql("INSERT INTO PART VALUES ('K007',7,'')");
            // STOL1 has pack size 2 and tax PDV13 in DART, but its MP price row in DCIJ carries
            // PDV25 at 25%, and the item line takes that one; DOST is the article the delivery
            // line maps to.
            rig.Sql("INSERT INTO DART VALUES ('STOL1','Stol','A','kom','NAM',2,'PDV13'),('DOST','Dostava kurirom','D','kom','USL',0,'PDV25')");
            rig.Sql("INSERT INTO DPOR VALUES ('PDV13','',13,0,0,''),('PDV25','',25,0,0,'')");
            rig.Sql("INSERT INTO DCIJ VALUES ('MP','STOL1','PDV25',25,80,100,0)");
            int id = PostOrder(rig, customerId: 7);

            Assert.Equal(1, rig.Com.GetOrderCOM("MP", id));
            // Importing the same id again returns 0 and writes no second header or lines.
            Assert.Equal(0, rig.Com.GetOrderCOM("MP", id));

            var header = rig.Sql("SELECT * FROM WEBZNAR").Single();
            // The header date is written as MM.dd.yyyy, the total 239 as a whole number, and the
            // shipping title as NOTP.
            Assert.Equal(new object[] { (long)id, "12.14.2026", "10:15:00", "K007", "001", "Ana Horvat", 239L, "processing", "Dostava" },
                new[] { "RBR", "DAT", "TIME", "PAR", "PRI", "NPAR", "VSP", "WEB_STATUS", "NOTP" }.Select(c => header["WEBZNAR_" + c]));
            var lines = rig.Sql("SELECT WEBPNAR_POZ, WEBPNAR_VP, WEBPNAR_ART, WEBPNAR_NART, WEBPNAR_POR, WEBPNAR_STP, WEBPNAR_KOL, WEBPNAR_PAK, WEBPNAR_PCSP, WEBPNAR_VSP, WEBPNAR_VBP, WEBPNAR_CBP FROM WEBPNAR ORDER BY WEBPNAR_POZ")
                .Select(l => string.Join("|", l.Values.Select(v => v is string ? v : Convert.ToDecimal(v).ToString("0.##"))));
            // The item line has quantity 2, and 2 / pack 2 gives PAK 1; VSP 250 is 200 net plus 50
            // tax. The delivery line is 4 net plus 1 tax, giving 5 gross, with PAK 0 because
            // DOST's pack size is 0. The fee becomes a type C line with no article or tax and -10
            // in each amount.
            Assert.Equal(new[]
            {
                "1|A|STOL1|Stol|PDV25|25|2|1|100|250|200|100",
                "2|D|DOST|Dostava kurirom|PDV25|25|1|0|5|5|4|4",
                "3|C||Popust||0|0|0|-10|-10|-10|-10",
            }, lines);
        }

        [Fact]
        public void Import_finds_a_guest_partner_by_email_and_the_tax_of_an_article_with_no_pack_size()
        {
            using var rig = new Rig();
            rig.Sql("INSERT INTO PART VALUES ('K008',0,'ivo@example.com')");
            // K008 has no customer id, so with customer id 0 on the order it is found by billing
            // email; STOL1 has a NULL pack size and no DCIJ row, so its tax comes from DART.
            rig.Sql("INSERT INTO DART VALUES ('STOL1','Stol','A','kom','NAM',NULL,'PDV25')");
            rig.Sql("INSERT INTO DPOR VALUES ('PDV25','',25,0,0,'')");
            int id = PostOrder(rig, email: "ivo@example.com");

            rig.Com.GetOrderCOM("MP", id);

            Assert.Equal("K008", rig.Sql("SELECT WEBZNAR_PAR FROM WEBZNAR").Single()["WEBZNAR_PAR"]);
            var line = rig.Sql("SELECT WEBPNAR_POR, WEBPNAR_VBP FROM WEBPNAR WHERE WEBPNAR_POZ = 1").Single();
            Assert.Equal(new object[] { "PDV25", 200m }, new[] { line["WEBPNAR_POR"], Convert.ToDecimal(line["WEBPNAR_VBP"]) });
        }

        [Fact]
        public void Import_that_fails_on_a_line_keeps_no_header_so_a_retry_imports_the_order()
        {
            using var rig = new Rig();
            int id = PostOrder(rig);
            // The trigger makes every WEBPNAR insert fail after the header is written; the -1
            // result and the empty WEBZNAR show that no header survives the failure.
            rig.Sql("CREATE TRIGGER disk_full BEFORE INSERT ON WEBPNAR BEGIN SELECT RAISE(ABORT, 'disk full'); END");

            Assert.Equal(-1, rig.Com.GetOrderCOM("MP", id));
            Assert.Empty(rig.Sql("SELECT * FROM WEBZNAR"));

            rig.Sql("DROP TRIGGER disk_full");
            Assert.Equal(1, rig.Com.GetOrderCOM("MP", id));
            // The retry writes the three lines: item, delivery and fee.
            Assert.Equal(3, rig.Sql("SELECT * FROM WEBPNAR").Count);
        }

        [Theory]
        [InlineData("MSSQL")]
        [InlineData("JET")]
        public void Import_after_the_header_is_deleted_replaces_the_lines(string provider)
        {
            using var rig = new Rig();
            // The same case runs under both provider values; for MSSQL the catalog names the test
            // database file.
            if (provider == "MSSQL")
            {
                rig.Com.DBDAT_PROVIDER = "MSSQL";
                rig.Com.DBDAT_INITCATALOG = rig.Db;
                rig.Com.DBDAT_DATASOURCE = "sqlserver";
            }
            int id = PostOrder(rig);
            rig.Com.GetOrderCOM("MP", id);
            // Deleting only the header leaves the old lines in place, so the re-import must
            // replace them; positions stay 1 to 3 with no duplicates.
            rig.Sql("DELETE FROM WEBZNAR");

            Assert.Equal(1, rig.Com.GetOrderCOM("MP", id));

            Assert.Equal(new object[] { 1L, 2L, 3L }, rig.Sql("SELECT WEBPNAR_POZ FROM WEBPNAR ORDER BY WEBPNAR_POZ").Select(r => r["WEBPNAR_POZ"]));
        }

        [Fact]
        public void Update_sends_status_and_delivery_line_and_drops_fees_or_answers_minus_one()
        {
            using var rig = new Rig();
            int id = PostOrder(rig);
            rig.Sql("INSERT INTO WEBZNAR (WEBZNAR_RBR, WEBZNAR_WEB_STATUS) VALUES (@p0, 'completed')", id);
            // The header carries the status to send; the delivery line D has 8 net and 10 gross.
            rig.Sql("INSERT INTO WEBPNAR (WEBPNAR_RBR, WEBPNAR_VP, WEBPNAR_VBP, WEBPNAR_VSP) VALUES (@p0,'A',200,250),(@p0,'D',8,10)", id);

            Assert.Equal(1, rig.Com.UpdateOrderCOM(id));
            // An id with no WEBZNAR row returns -1.
            Assert.Equal(-1, rig.Com.UpdateOrderCOM(id + 1));

            var order = rig.Get("orders/" + id);
            Assert.Equal("completed", (string)order["status"]);
            // Delivery goes out as net 8 with tax 10 - 8 = 2.
            Assert.Equal(new[] { 8m, 2m }, new[] { decimal.Parse((string)order["shipping_lines"][0]["total"]), decimal.Parse((string)order["shipping_lines"][0]["total_tax"]) });
            // The fee posted with the order is gone after the update.
            Assert.Empty(order["fee_lines"].AsArray());
        }
    }
}
