/*
 * Keeps a WooCommerce shop and a local OLE DB database in step, blocking on each asynchronous REST
 * call until it finishes. UpdateOrderCOM reads one order from the shop, replaces its status and
 * shipping figures with values from the WEBZNAR and WEBPNAR tables, and sends the order back.
 * AnalizaSinkronizacijeCOM pages through the shop's categories or products and adds one DWAS row
 * for each. Both methods build their own REST client from the WooCommerce_RestApi_* properties and
 * their own connection from the DBDAT_* properties, so those must be set before either is called.
 * Sha512HashCOM stands apart and only hashes a string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.ComponentModel;


using WooCommerceNET;
using WooCommerceNET.WooCommerce.v3;
using OrderShippingLine = WooCommerceNET.WooCommerce.v2.OrderShippingLine;
using OrderFeeLine = WooCommerceNET.WooCommerce.v2.OrderFeeLine;
using ProductMeta = WooCommerceNET.WooCommerce.v2.ProductMeta;

using System.Data.OleDb;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Runtime;

namespace CalroTec.COM
{
    public partial class CentralniInformacijskiSustavCOM
    {
        /// <summary>
        /// Each REST method appends "/wp-json/wc/v3/" to the URL, so it should be the shop root.
        /// The public and secret keys go straight to RestAPI as the credential pair.
        /// </summary>
        public string WooCommerce_RestApi_Url { get; set; }
        public string WooCommerce_RestApi_PublicKey { get; set; }
        public string WooCommerce_RestApi_SecretKey { get; set; }
        public string WooCommerce_Ftp_UploadPath { get; set; }

        /// <summary>
        /// A DBDAT_PROVIDER of exactly "MSSQL" selects SQLOLEDB with catalog, user and password.
        /// Any other value, null included, selects Jet 4.0, where DATASOURCE is the database file
        /// and only the password is used.
        /// </summary>
        public string DBDAT_PROVIDER { get; set; }
        public string DBDAT_DATASOURCE { get; set; }
        public string DBDAT_INITCATALOG { get; set; }
        public string DBDAT_USERNAME { get; set; }
        public string DBDAT_PASSWORD { get; set; }
        public string DBDAT_SHEMA { get; set; }

        /// <summary>
        /// Returns 1 when the order was read, adjusted and written back. Returns -1 when any step
        /// inside the try throws. Failures before the try reach the caller as exceptions.
        /// </summary>
        public int UpdateOrderCOM( int pvar_orderid )
        {
            RestAPI rest = new RestAPI(this.WooCommerce_RestApi_Url + "/wp-json/wc/v3/", this.WooCommerce_RestApi_PublicKey, this.WooCommerce_RestApi_SecretKey);
            WCObject wc = new WCObject(rest);
            int lvar_retval = 0;
            
            // pvar_orderid must not be negative: Convert.ToUInt32 throws OverflowException for it,
            // and this runs outside the try, so the caller gets the exception rather than -1.
            ulong lvar_orderid = Convert.ToUInt32(pvar_orderid);
            string lvar_status = "";
            decimal lvar_shipping_total = 0;
            decimal lvar_shipping_tax = 0;

            OleDbConnection conn = new OleDbConnection();
            if (DBDAT_PROVIDER == "MSSQL")
            {
                conn.ConnectionString = "Provider=SQLOLEDB;" + "Data Source=" + DBDAT_DATASOURCE + ";" + "Initial Catalog=" + DBDAT_INITCATALOG + ";" + "User ID=" + DBDAT_USERNAME + ";" + "Password=" + DBDAT_PASSWORD + ";" + "";
            }
            else
            {
                conn.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;" + "Data Source=" + DBDAT_DATASOURCE + ";" + "Jet OLEDB:Database Password=" + DBDAT_PASSWORD + ";" + "";
            }
            // Opening happens outside the try, so an unreachable server or bad credentials throw
            // to the caller instead of returning -1.
            conn.Open();
            OleDbCommand cmd = new OleDbCommand();
            cmd.Connection = conn;
            cmd.CommandType = CommandType.Text;
            
            try
            {
                // Blocks the calling thread until the shop answers.
                var order = wc.Order.Get(lvar_orderid).GetAwaiter().GetResult();


                lvar_status = order.status;

                // With several shipping lines, only the last line's total and tax are kept. With
                // none, both stay 0.
                if (order.shipping_lines.Count > 0)
                {
                    foreach (OrderShippingLine shipping in order.shipping_lines)
                    {
                        lvar_shipping_total = Convert.ToDecimal(shipping.total);
                        lvar_shipping_tax = Convert.ToDecimal(shipping.total_tax);
                    }
                }

                // If WEBZNAR holds a row for this order, its status replaces the one from the
                // shop, and with several rows the last one read wins. A DBNull status becomes an
                // empty string, because DBNull.ToString returns "".
                cmd.CommandText = "SELECT WEBZNAR_RBR,WEBZNAR_WEB_STATUS FROM WEBZNAR WHERE WEBZNAR_RBR = " + lvar_orderid.ToString();
                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            lvar_status = reader[1].ToString() ?? "";
                        }
                    }
                    reader.Close();
                }

                // Only rows whose WEBPNAR_VP is "D" count. The total comes from WEBPNAR_VBP and
                // the tax is VSP minus VBP, so VSP 12.50 and VBP 10.00 give total 10.00 and tax
                // 2.50. With several such rows the last one wins; with none, the shop's own
                // figures read above are kept.
                cmd.CommandText = "SELECT WEBPNAR_RBR,WEBPNAR_VP,WEBPNAR_VBP,(WEBPNAR_VSP - WEBPNAR_VBP) AS WEBPNAR_IP FROM WEBPNAR WHERE WEBPNAR_RBR = " + lvar_orderid.ToString();
                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            if (reader[1].ToString() == "D") //dostava
                            {
                                lvar_shipping_total = Convert.ToDecimal(reader[2]);
                                lvar_shipping_tax = Convert.ToDecimal(reader[3]);
                            }
                        }
                    }
                    reader.Close();
                }

                order.status = lvar_status;

                // Every shipping line receives the same total and tax, so an order with two lines
                // carries the figures on both.
                if (order.shipping_lines.Count > 0)
                {
                    foreach (OrderShippingLine shipping in order.shipping_lines)
                    {
                        shipping.total = lvar_shipping_total;
                        shipping.total_tax = lvar_shipping_tax;
                    }
                }

                // The fee lines sent with the update are replaced by an empty list.
                order.fee_lines = new List<OrderFeeLine>();

                // The whole order object as read and edited is sent back under the same id.
                wc.Order.Update(lvar_orderid, order).GetAwaiter().GetResult();

                lvar_retval = 1;
            }
            catch
            {
                // Any exception from the REST calls or the database lands here. It is not logged,
                // and the caller only sees -1.
                lvar_retval = -1;
            }

            // Reached on success and on a caught failure alike, since the catch does not rethrow.
            conn.Close();

                        
            return lvar_retval;
        }

        /// <summary>
        /// Returns 1 whenever no exception escapes, including for keys other than "DWKA" and
        /// "DART", which do nothing. Nothing here deletes DWAS rows, so a repeated call adds the
        /// same items again.
        /// </summary>
        public int AnalizaSinkronizacijeCOM(string pvar_web_key)
        {
            RestAPI rest = new RestAPI(this.WooCommerce_RestApi_Url + "/wp-json/wc/v3/", this.WooCommerce_RestApi_PublicKey, this.WooCommerce_RestApi_SecretKey);
            WCObject wc = new WCObject(rest);
                       
            string lvar_sql = "";
            string lvar_web_key = "";
            double lvar_web_id = 0;
            string lvar_web_name = "";
            string lvar_web_slug = "";
            decimal lvar_web_cijena = 0;
            int lvar_web_menu_order = 0;
            int lvar_web_parent = 0;
            int lvar_web_imagecount = 0;
            int lvar_web_pdfcount = 0;

            using OleDbConnection conn = new OleDbConnection();
            // The connection is declared with using, so it is disposed when the method exits, also
            // when an exception escapes from the DWKA loop.
            if (DBDAT_PROVIDER == "MSSQL")
            {
                conn.ConnectionString = "Provider=SQLOLEDB;" + "Data Source=" + DBDAT_DATASOURCE + ";" + "Initial Catalog=" + DBDAT_INITCATALOG + ";" + "User ID=" + DBDAT_USERNAME + ";" + "Password=" + DBDAT_PASSWORD + ";" + "";
            }
            else
            {
                conn.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;" + "Data Source=" + DBDAT_DATASOURCE + ";" + "Jet OLEDB:Database Password=" + DBDAT_PASSWORD + ";" + "";
            }
            conn.Open();
            OleDbCommand cmd = new OleDbCommand();
            cmd.Connection = conn;
            cmd.CommandType = CommandType.Text;

            // Categories are read ten per page, starting at page 1. The page number rises after
            // each non-empty page, and the first empty page ends the loop. Exceptions here are not
            // caught and leave the method after any rows already inserted.
            if (pvar_web_key == "DWKA")
            {
                Dictionary<string, string> Parameters_DWKA = new Dictionary<string, string>();
            
                Parameters_DWKA.Add("per_page", "10");
                int br = 1;
                Parameters_DWKA.Add("page", br.ToString());

                bool ll_izlaz = false;
                while (!ll_izlaz)
                {
                    List<ProductCategory> terms = wc.Category.GetAll(Parameters_DWKA).GetAwaiter().GetResult();
                    if (terms.Count > 0)
                    {
                        foreach (ProductCategory category in terms)
                        {
                            //lista parametara
                            lvar_web_key = "DWKA";
                            // The id is stored as a double and written into the SQL text with
                            // ToString.
                            lvar_web_id = Convert.ToDouble(category.id);
                            lvar_web_name = category.name ?? "";
                            lvar_web_slug = category.slug ?? "";
                            lvar_web_cijena = 0;
                            lvar_web_menu_order = Convert.ToInt32(category.menu_order);
                            lvar_web_parent = Convert.ToInt32(category.parent);
                            lvar_web_imagecount = 0;
                            lvar_web_pdfcount = 0;
                            // Names and slugs are cut to 255 characters before the insert.
                            if (lvar_web_name.Length > 255)
                            {
                                lvar_web_name = lvar_web_name.Substring(0, 255);
                            }
                            if (lvar_web_slug.Length > 255)
                            {
                                lvar_web_slug = lvar_web_slug.Substring(0, 255);
                            }

                            //sql string
                            lvar_sql = "";
                            lvar_sql = lvar_sql + "INSERT INTO DWAS ";
                            lvar_sql = lvar_sql + "(";
                            lvar_sql = lvar_sql + "DWAS_WEB_KEY,";
                            lvar_sql = lvar_sql + "DWAS_WEB_ID,";
                            lvar_sql = lvar_sql + "DWAS_WEB_NAME,";
                            lvar_sql = lvar_sql + "DWAS_WEB_SLUG,";
                            lvar_sql = lvar_sql + "DWAS_WEB_CIJENA,";
                            lvar_sql = lvar_sql + "DWAS_WEB_MENU_ORDER,";
                            lvar_sql = lvar_sql + "DWAS_WEB_PARENT,";
                            lvar_sql = lvar_sql + "DWAS_WEB_IMAGECOUNT,";
                            lvar_sql = lvar_sql + "DWAS_WEB_PDFCOUNT";
                            lvar_sql = lvar_sql + ") VALUES (";
                            // The key is a fixed literal and the numeric columns are formatted
                            // into the text. Name and slug go through the two "?" placeholders.
                            lvar_sql = lvar_sql + "'" + lvar_web_key + "',";
                            lvar_sql = lvar_sql + lvar_web_id.ToString() + ",";
                            lvar_sql = lvar_sql + "?,";
                            lvar_sql = lvar_sql + "?,";
                            lvar_sql = lvar_sql + lvar_web_cijena.ToString() + ",";
                            lvar_sql = lvar_sql + lvar_web_menu_order.ToString() + ",";
                            lvar_sql = lvar_sql + lvar_web_parent.ToString() + ",";
                            lvar_sql = lvar_sql + lvar_web_imagecount.ToString() + ",";
                            lvar_sql = lvar_sql + lvar_web_pdfcount.ToString();
                            lvar_sql = lvar_sql + ")";
                            cmd.CommandText = lvar_sql;
                            // OLE DB binds "?" placeholders by position, not by name, so the
                            // AddWithValue calls must follow the order of the "?" marks; "@name"
                            // and "@slug" are only labels. Clearing is needed because the one
                            // command is reused for every row, and parameters would otherwise pile
                            // up.
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@name", lvar_web_name);
                            cmd.Parameters.AddWithValue("@slug", lvar_web_slug);
                            cmd.ExecuteNonQuery();

                        }
                        br = br + 1;
                        Parameters_DWKA["page"] = br.ToString();
                    }
                    else
                    {
                        ll_izlaz = true;
                    }
                }

            }

            // Products are read a hundred per page, with the same page counting as for categories.
            // Each page request and its inserts sit inside one try.
            if (pvar_web_key == "DART")
            {
                Dictionary<string, string> Parameters_DART = new Dictionary<string, string>();

                Parameters_DART.Add("per_page", "100");
                int br = 1;
                Parameters_DART.Add("page", br.ToString());

                bool ll_izlaz = false;
                while (!ll_izlaz)
                {
                    try
                    {
                        List<Product> products = wc.Product.GetAll(Parameters_DART).GetAwaiter().GetResult();
                        if (products.Count > 0)
                        {
                            foreach (Product product in products)
                            {
                                //lista parametara
                                lvar_web_key = "DART";
                                lvar_web_id = Convert.ToDouble(product.id);
                                // Padding with 250 spaces before Substring(0, 250) lets the cut
                                // work on any length. "Chair" becomes "Chair" plus 245 spaces, and
                                // TrimEnd gives "Chair" back, while a 300-character name keeps its
                                // first 250. A null name ends up empty, and trailing spaces of the
                                // original are dropped as well.
                                lvar_web_name = product.name + new string(' ', 250);
                                lvar_web_name = lvar_web_name.Substring(0, 250).TrimEnd();
                                // Apostrophes are removed from the name only; the slug keeps them.
                                lvar_web_name = lvar_web_name.Replace("'", "");
                                lvar_web_slug = product.slug + new string(' ', 250);
                                lvar_web_slug = lvar_web_slug.Substring(0, 250).TrimEnd();
                                lvar_web_cijena = Convert.ToDecimal(product.regular_price);
                                lvar_web_menu_order = 0;
                                lvar_web_parent = 0;
                                lvar_web_imagecount = product.images.Count;
                                //u foreach petlji na product.meta_data tražiti gdje je j.key="_woodmart_product_custom_tab_title" i j.value je "PREUZIMANJA"
                                lvar_web_pdfcount = 0;
                                // DWAS_WEB_PDFCOUNT is a 0/1 flag set by any matching meta entry,
                                // not a count of files.
                                foreach (ProductMeta meta in product.meta_data.ToList())
                                {
                                    if (meta.key == "_woodmart_product_custom_tab_title" && meta.value?.ToString() == "PREUZIMANJA")
                                    {
                                        lvar_web_pdfcount = 1;
                                    }
                                }

                                //sql string
                                lvar_sql = "";
                                lvar_sql = lvar_sql + "INSERT INTO DWAS ";
                                lvar_sql = lvar_sql + "(";
                                lvar_sql = lvar_sql + "DWAS_WEB_KEY,";
                                lvar_sql = lvar_sql + "DWAS_WEB_ID,";
                                lvar_sql = lvar_sql + "DWAS_WEB_NAME,";
                                lvar_sql = lvar_sql + "DWAS_WEB_SLUG,";
                                lvar_sql = lvar_sql + "DWAS_WEB_CIJENA,";
                                lvar_sql = lvar_sql + "DWAS_WEB_MENU_ORDER,";
                                lvar_sql = lvar_sql + "DWAS_WEB_PARENT,";
                                lvar_sql = lvar_sql + "DWAS_WEB_IMAGECOUNT,";
                                lvar_sql = lvar_sql + "DWAS_WEB_PDFCOUNT";
                                lvar_sql = lvar_sql + ") VALUES (";
                                lvar_sql = lvar_sql + "'" + lvar_web_key + "',";
                                lvar_sql = lvar_sql + lvar_web_id.ToString() + ",";
                                lvar_sql = lvar_sql + "?,";
                                lvar_sql = lvar_sql + "?,";
                                // The price is stored in whole hundredths, so 19.99 becomes 1999.
                                // Math.Round on a decimal rounds halves to even, so 0.125 gives
                                // 12.5 and then 12.
                                lvar_sql = lvar_sql + Math.Round(lvar_web_cijena * 100,0).ToString() + ",";
                                lvar_sql = lvar_sql + lvar_web_menu_order.ToString() + ",";
                                lvar_sql = lvar_sql + lvar_web_parent.ToString() + ",";
                                lvar_sql = lvar_sql + lvar_web_imagecount.ToString() + ",";
                                lvar_sql = lvar_sql + lvar_web_pdfcount.ToString();
                                lvar_sql = lvar_sql + ")";
                                cmd.CommandText = lvar_sql;
                                cmd.Parameters.Clear();
                                cmd.Parameters.AddWithValue("@name", lvar_web_name);
                                cmd.Parameters.AddWithValue("@slug", lvar_web_slug);
                                cmd.ExecuteNonQuery();
                            }
                            br = br + 1;
                            Parameters_DART["page"] = br.ToString();
                        }
                        else
                        {
                            ll_izlaz = true;
                        }
                    }
                    catch (Exception e)
                    {
                        // The error row fills only the key and the name, which holds the exception
                        // message cut to 250 characters without apostrophes. Rows inserted for
                        // earlier pages stay in DWAS.
                        lvar_web_key = "DART";
                        lvar_web_name = e.Message + new string(' ', 250);
                        lvar_web_name = lvar_web_name.Substring(0, 250).TrimEnd();
                        lvar_web_name = lvar_web_name.Replace("'", "");
                        //sql string
                        lvar_sql = "";
                        lvar_sql = lvar_sql + "INSERT INTO DWAS ";
                        lvar_sql = lvar_sql + "(";
                        lvar_sql = lvar_sql + "DWAS_WEB_KEY,";
                        lvar_sql = lvar_sql + "DWAS_WEB_NAME";
                        lvar_sql = lvar_sql + ") VALUES (";
                        lvar_sql = lvar_sql + "'" + lvar_web_key + "',";
                        lvar_sql = lvar_sql + "?";
                        lvar_sql = lvar_sql + ")";
                        cmd.CommandText = lvar_sql;
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@name", lvar_web_name);
                        cmd.ExecuteNonQuery();
                        // A failure ends the listing after its error row; otherwise a shop that
                        // keeps failing would be asked for page after page without end.
                        ll_izlaz = true;
                    }

                }

            }

            // Closing here is repeated by the using disposal at method exit.
            conn.Close();

            return 1;

        }

        /// <summary>
        /// Returns the SHA-512 of the UTF-8 bytes as 128 lowercase hex characters, two per hash
        /// byte. BitConverter gives "AB-CD-…", and the dashes are removed before lowercasing. A
        /// null input throws ArgumentNullException from GetBytes.
        /// </summary>
        public string Sha512HashCOM(string data)
        {
            string lvar_retval = "";

            using (var sha512 = SHA512.Create())
            {
                byte[] bytes = Encoding.UTF8.GetBytes(data);
                lvar_retval = BitConverter.ToString(sha512.ComputeHash(bytes)).Replace("-", string.Empty);
                lvar_retval = lvar_retval.ToLower();
            }
            return lvar_retval;
        }

    }


}
