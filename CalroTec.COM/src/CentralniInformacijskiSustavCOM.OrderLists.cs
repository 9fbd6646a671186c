/*
 * Counts and lists WooCommerce orders placed within a date range, using the WooCommerce v3 REST
 * API through WooCommerceNET. Both methods build a new client from the class's URL and key
 * settings. They read the range from eight-character year-month-day strings and make the last day
 * inclusive. They block on the asynchronous GetAll call. One method pages through every match to
 * total them, and the other fetches a single page and returns its order ids as strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using WooCommerceNET;
using WooCommerceNET.WooCommerce.v3;

namespace CalroTec.COM
{
    public partial class CentralniInformacijskiSustavCOM
    {

        /// <summary>
        /// Counts matches by requesting pages of 100 until a page comes back empty, so 250 orders
        /// take four requests: 100, 100, 50, then an empty page.
        /// </summary>
        public int GetOrderCountCOM(string pvar_razdoblje_od, string pvar_razdoblje_do)
        {

            RestAPI rest = new RestAPI(WooCommerce_RestApi_Url + "/wp-json/wc/v3/", WooCommerce_RestApi_PublicKey, WooCommerce_RestApi_SecretKey);
            WCObject wc = new WCObject(rest);

            // Desired Dates
            DateTime datumOd = new DateTime(
            Convert.ToInt32(pvar_razdoblje_od.Substring(0, 4)), //year (int)
            Convert.ToInt32(pvar_razdoblje_od.Substring(4, 2)), //month (int)
            Convert.ToInt32(pvar_razdoblje_od.Substring(6, 2)), //day (int)
            0, //hour (int)
            0, //minute (int)
            0 //second (int)
            );

            // Setting the end time to 23:59:59 makes orders from the whole "to" day fall inside
            // the range.
            DateTime datumDo = new DateTime(
            Convert.ToInt32(pvar_razdoblje_do.Substring(0, 4)), //year (int)
            Convert.ToInt32(pvar_razdoblje_do.Substring(4, 2)), //month (int)
            Convert.ToInt32(pvar_razdoblje_do.Substring(6, 2)), //day (int)
            23, //hour (int)
            59, //minute (int)
            59  //second (int)
            );

            int ukupnoRacuna = 0;

            // Configura filters
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("per_page", "100");
            // The "u" format writes the value as sortable text ending in Z without converting it
            // from local time.
            parameters.Add("after", datumOd.ToString("u"));
            parameters.Add("before", datumDo.ToString("u"));
            var page = 1; parameters.Add("page", page.ToString());

            // Excute order pages to count orders
            bool quit = false;
            while (!quit)
            {
                // Get Orders
                List<Order> orderList = wc.Order.GetAll(parameters).GetAwaiter().GetResult();

                // Only an empty page stops the loop, so a final short page still costs one more
                // request.
                if (orderList.Count > 0)
                {
                    ukupnoRacuna = ukupnoRacuna + orderList.Count;
                    page = page + 1;
                    parameters["page"] = page.ToString();
                }
                else
                {
                    quit = true;
                }
            }

            return ukupnoRacuna;

        }


        /// <summary>
        /// The pvar_offset value is sent as the page number, not a record offset, so a limit of 20
        /// and an offset of 3 return orders 41 to 60 of the range.
        /// </summary>
        public string[] GetOrderNizCOM(string pvar_razdoblje_od, string pvar_razdoblje_do, int pvar_limit, int pvar_offset)
        {

            RestAPI rest = new RestAPI(WooCommerce_RestApi_Url + "/wp-json/wc/v3/", WooCommerce_RestApi_PublicKey, WooCommerce_RestApi_SecretKey);
            WCObject wc = new WCObject(rest);

            // Desired Dates
            DateTime datumOd = new DateTime(
            Convert.ToInt32(pvar_razdoblje_od.Substring(0, 4)), //year (int)
            Convert.ToInt32(pvar_razdoblje_od.Substring(4, 2)), //month (int)
            Convert.ToInt32(pvar_razdoblje_od.Substring(6, 2)), //day (int)
            0, //hour (int)
            0, //minute (int)
            0 //second (int)
            );

            DateTime datumDo = new DateTime(
            Convert.ToInt32(pvar_razdoblje_do.Substring(0, 4)), //year (int)
            Convert.ToInt32(pvar_razdoblje_do.Substring(4, 2)), //month (int)
            Convert.ToInt32(pvar_razdoblje_do.Substring(6, 2)), //day (int)
            23, //hour (int)
            59, //minute (int)
            59  //second (int)
            );

            // The array always holds pvar_limit entries, so slots with no order keep "0" and
            // callers get a fixed length back.
            string[] nizRacuna = new string[pvar_limit];

            // Niz se polni s nulama
            for (int i = 0; i < pvar_limit; i++)
            {
                nizRacuna[i] = "0";
            }

            // Configura filters
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("per_page", pvar_limit.ToString());
            parameters.Add("after", datumOd.ToString("u"));
            parameters.Add("before", datumDo.ToString("u"));
            parameters.Add("page", pvar_offset.ToString());

            // Get Orders
            List<Order> orderList = wc.Order.GetAll(parameters).GetAwaiter().GetResult();

            if (orderList.Count > 0)
            {

                // Update niz with orders for this page
                for (int i = 0; i < orderList.Count; i++)
                {
                    nizRacuna[i] = orderList[i].id.ToString();
                }
            }

                
            return nizRacuna;
        }

    }
}
