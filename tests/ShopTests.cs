/*
 * Checks the COM object's utility calls against the shop server: the connection test, the sync
 * analysis that copies shop categories or products into DWAS, and the SHA-512 helper. The DART
 * analysis test also checks that a request failing on a wrong key still finishes and leaves a
 * single row describing the error.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace CalroTec.COM.Tests
{
    public class ShopTests
    {
        [Fact]
        public void TestCOM_answers_the_text_only_when_the_shop_has_a_category_and_refuses_a_wrong_key()
        {
            using var rig = new Rig();
            // With no category in the shop the call answers "error", and after one category is
            // added it returns the given text.
            Assert.Equal("error", rig.Com.TestCOM("ok"));
            rig.Post("products/categories", """{"name":"Namjestaj"}""");
            Assert.Equal("ok", rig.Com.TestCOM("ok"));

            rig.Com.WooCommerce_RestApi_SecretKey = "wrong";
            // A wrong secret makes the shop answer 401, which surfaces as an HttpRequestException
            // rather than as "error".
            var error = Assert.Throws<HttpRequestException>(() => rig.Com.TestCOM("ok"));
            Assert.Equal(System.Net.HttpStatusCode.Unauthorized, error.StatusCode);
        }

        [Fact]
        public void Analysis_writes_a_row_per_category_for_DWKA()
        {
            using var rig = new Rig();
            rig.Post("products/categories", """{"name":"Namjestaj"}""");
            // Stolovi is the second category, web id 2, with parent 1 and menu order 2, matching
            // the expected row.
            rig.Post("products/categories", """{"name":"Stolovi","parent":1,"menu_order":2}""");

            Assert.Equal(1, rig.Com.AnalizaSinkronizacijeCOM("DWKA"));

            var rows = rig.Sql("SELECT DWAS_WEB_KEY, DWAS_WEB_ID, DWAS_WEB_NAME, DWAS_WEB_SLUG, DWAS_WEB_MENU_ORDER, DWAS_WEB_PARENT FROM DWAS ORDER BY DWAS_WEB_ID");
            Assert.Equal(2, rows.Count);
            Assert.Equal(new object[] { "DWKA", 2L, "Stolovi", "stolovi", 2L, 1L }, rows[1].Values);
        }

        [Fact]
        public async Task Analysis_writes_price_in_hundredths_image_count_and_download_flag_for_DART_and_one_row_for_a_failure()
        {
            using var rig = new Rig();
            // Prices are stored in hundredths: 19.99 gives 1999 and 5 gives 500. The download flag
            // is 1 only where the custom tab title meta is PREUZIMANJA.
            rig.Post("products", """{"name":"Stol","regular_price":"19.99","images":[{"src":"a.jpg"},{"src":"b.jpg"}],"meta_data":[{"key":"_woodmart_product_custom_tab_title","value":"PREUZIMANJA"}]}""");
            rig.Post("products", """{"name":"Stolica","regular_price":"5","images":[],"meta_data":[{"key":"_woodmart_product_custom_tab_title","value":"OPIS"}]}""");

            Assert.Equal(1, rig.Com.AnalizaSinkronizacijeCOM("DART"));

            var rows = rig.Sql("SELECT DWAS_WEB_NAME, DWAS_WEB_CIJENA, DWAS_WEB_IMAGECOUNT, DWAS_WEB_PDFCOUNT FROM DWAS WHERE DWAS_WEB_KEY = 'DART' ORDER BY DWAS_WEB_ID");
            Assert.Equal(new object[] { "Stol", 1999L, 2L, 1L }, rows[0].Values);
            Assert.Equal(new object[] { "Stolica", 500L, 0L, 0L }, rows[1].Values);

            rig.Sql("DELETE FROM DWAS");
            rig.Com.WooCommerce_RestApi_SecretKey = "wrong";
            var run = Task.Run(() => rig.Com.AnalizaSinkronizacijeCOM("DART"));
            // The failing run must finish within 30 seconds; WhenAny returns the run task only if
            // it completed before the delay.
            Assert.Same(run, await Task.WhenAny(run, Task.Delay(TimeSpan.FromSeconds(30))));
            Assert.Equal(1, await run);
            // The one row left for the failure starts DWAS_WEB_NAME with the HTTP status code.
            Assert.StartsWith("401", (string)rig.Sql("SELECT DWAS_WEB_NAME FROM DWAS").Single()["DWAS_WEB_NAME"]);
        }

        [Fact]
        public void Sha512HashCOM_gives_the_known_digest()
        {
            // The expected value has 128 lowercase hex characters, so the output must be the full
            // 64-byte digest in lowercase hex with no separators.
            Assert.Equal("ddaf35a193617abacc417349ae20413112e6fa4e89a97ea20a9eeee64b55d39a2192992a274fc1a836ba3c23a3feebbd454d4423643ce80e2a9ac94fa54ca49f",
                new CentralniInformacijskiSustavCOM().Sha512HashCOM("abc"));
        }
    }
}
