/*
 * Keeps the product categories of a WooCommerce shop in step with a local DWKA category table
 * reached over OLE DB, using the shop's v3 REST API through WooCommerceNET. TestCOM checks that
 * the API answers by asking for one page of categories. SinkProductCategoryCOM works in one of two
 * directions. With call 1 it pushes one local category to the shop: it creates the category and
 * writes the new shop id and slug back into DWKA, or it updates or deletes an existing one. With
 * call 2 it pulls every shop category, page by page, into DWKA. Connection strings come from the
 * DBDAT_ settings for either SQL Server or a Jet database file, and an optional second connection
 * reads image paths from a separate DIMG store.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using WooCommerceNET;
using WooCommerceNET.WooCommerce.v3;

namespace CalroTec.COM
{
    public partial class CentralniInformacijskiSustavCOM
    {

        /// <summary>
        /// Returns the given string when the first page of up to ten shop categories holds at least
        /// one entry, and "error" when that page is empty; an exception from the request is not
        /// caught here and reaches the caller.
        /// </summary>
        public string TestCOM(string test)
        {
            string value = "";
            // The v3 REST path is appended to the shop base URL, and the public and secret keys
            // authenticate every request made through wc.
            RestAPI rest = new RestAPI(WooCommerce_RestApi_Url + "/wp-json/wc/v3/", WooCommerce_RestApi_PublicKey, WooCommerce_RestApi_SecretKey);
            WCObject wc = new WCObject(rest);

            var parameters = new Dictionary<string, string>();
            parameters.Add("per_page", "10");
            parameters.Add("page", "1");

            if (wc.Category.GetAll(parameters).GetAwaiter().GetResult().Count > 0)
            {
                value = test;
            }
            else
            {
                value = "error";
            }


            return value;
        }

        /// <summary>
        /// pvar_call 1 pushes the DWKA row with code pvar_dwka_sif to the shop, and 2 pulls all
        /// shop categories into DWKA; any other value only opens and closes the connections and
        /// returns 0. The result is 1 when a push or pull reaches its end, otherwise 0.
        /// pvar_category_dbdatdimg = 1 reads image paths from a separate DIMG database.
        /// </summary>
        public int SinkProductCategoryCOM(int pvar_call, string pvar_dwka_sif, int pvar_category_dbdatdimg = 0)
        {
            RestAPI rest = new RestAPI(WooCommerce_RestApi_Url + "/wp-json/wc/v3/", WooCommerce_RestApi_PublicKey, WooCommerce_RestApi_SecretKey);
            WCObject wc = new WCObject(rest);


            var result = 0;
            string query = "";

            string vlv_sif = "";
            string vlv_naz = "";
            string vlv_rod = "";
            string vlv_nivo = "";

            int vlv_akt = 0;

            string vlw_picture = "";
            int vlv_weborder = 0;
            ulong vlv_webid = 0;
            string vlv_webslug = "";

            // Shop id of the parent category; it stays 0 when the category is top-level or its
            // parent has no shop id.
            ulong vlvp_webid = 0;

            string vlw_extension = "";
            string vlw_imageurl_file = "";
            string vlw_imageurl_http = "";

            using OleDbConnection conn = new OleDbConnection();
            // Any provider value other than "MSSQL" is treated as a Jet database file.
            if (DBDAT_PROVIDER == "MSSQL")
            {
                conn.ConnectionString = @"Provider=SQLOLEDB;Data Source=" + DBDAT_DATASOURCE + ";Initial Catalog=" + DBDAT_INITCATALOG + ";User ID=" + DBDAT_USERNAME + ";Password=" + DBDAT_PASSWORD + ";";
            }
            else
            {
                conn.ConnectionString = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + DBDAT_DATASOURCE + ";Jet OLEDB:Database Password=" + DBDAT_PASSWORD + ";";
            }
            conn.Open();

            OleDbCommand command = new OleDbCommand();
            command.Connection = conn;
            command.CommandType = CommandType.Text;

            using OleDbConnection connimg = new OleDbConnection();
            // With flag 1 the image connection points at a sibling database: "DIMG" is appended to
            // the catalog name for SQL Server, and for Jet ".MDB" in the path becomes "DIMG.MDB".
            // For example, C:\DATA\FIRMA.MDB becomes C:\DATA\FIRMADIMG.MDB. Replace is
            // case-sensitive, so a path ending in ".mdb" is left as it is. Any other flag value
            // reuses the main database.
            if (pvar_category_dbdatdimg == 1)
            {
                if (DBDAT_PROVIDER == "MSSQL")
                {
                    connimg.ConnectionString = @"Provider=SQLOLEDB;Data Source=" + DBDAT_DATASOURCE + ";Initial Catalog=" + DBDAT_INITCATALOG + "DIMG;User ID=" + DBDAT_USERNAME + ";Password=" + DBDAT_PASSWORD + ";";
                }
                else
                {
                    connimg.ConnectionString = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + DBDAT_DATASOURCE.Replace(".MDB", "DIMG.MDB") + ";Jet OLEDB:Database Password=" + DBDAT_PASSWORD + ";";
                }
            }
            else
            {
                if (DBDAT_PROVIDER == "MSSQL")
                {
                    connimg.ConnectionString = @"Provider=SQLOLEDB;Data Source=" + DBDAT_DATASOURCE + ";Initial Catalog=" + DBDAT_INITCATALOG + ";User ID=" + DBDAT_USERNAME + ";Password=" + DBDAT_PASSWORD + ";";
                }
                else
                {
                    connimg.ConnectionString = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + DBDAT_DATASOURCE + ";Jet OLEDB:Database Password=" + DBDAT_PASSWORD + ";";
                }
            }
            connimg.Open();

            OleDbCommand commandimg = new OleDbCommand();
            commandimg.Connection = connimg;
            commandimg.CommandType = CommandType.Text;

            // Three commands share the main connection: command for writes, commandx for reading
            // category rows and commandv for the parent lookup.
            OleDbCommand commandx = new OleDbCommand();
            commandx.Connection = conn;
            commandx.CommandType = CommandType.Text;


            OleDbCommand commandv = new OleDbCommand();
            commandv.Connection = conn;
            commandv.CommandType = CommandType.Text;

            if (pvar_call == 1)
            {

                // These are reset so that a code with no DWKA row leaves an empty name and zero
                // ids.
                vlv_sif = "";
                vlv_naz = "";
                vlv_rod = "";
                vlw_picture = "";
                vlv_akt = 0;
                vlv_webid = 0;
                vlv_webslug = "";
                vlvp_webid = 0;

                try
                {
                    commandx.CommandText = "SELECT * FROM DWKA WHERE DWKA_SIF = ?";
                    commandx.Parameters.Clear();
                    commandx.Parameters.AddWithValue("?", pvar_dwka_sif ?? "");
                    using (OleDbDataReader readerx = commandx.ExecuteReader())
                    {
                        if (readerx.HasRows == true)
                        {
                            // If several rows match the code, the values of the last one read are
                            // kept.
                            while (readerx.Read())
                            {
                                vlv_sif = (readerx["DWKA_SIF"]?.ToString() ?? "");
                                vlv_naz = (readerx["DWKA_NAZ"]?.ToString() ?? "");
                                vlv_rod = (readerx["DWKA_ROD"]?.ToString() ?? "");
                                vlw_picture = (readerx["DWKA_PICTURE"]?.ToString() ?? "");
                                // Convert throws on a database null in these numeric columns; the
                                // empty catch absorbs it, leaving the variables not yet read at
                                // their reset values.
                                vlv_akt = Convert.ToInt32(readerx["DWKA_AKT"]);
                                vlv_weborder = Convert.ToInt32(readerx["DWKA_WEBORDER"]);
                                vlv_webid = Convert.ToUInt32(readerx["DWKA_WEBID"]);
                                vlv_webslug = (readerx["DWKA_WEBSLUG"]?.ToString() ?? "");

                                // DWKA_ROD holds the parent's code, and the parent row's
                                // DWKA_WEBID becomes the shop parent id.
                                vlvp_webid = 0;
                                commandv.CommandText = "SELECT DWKA_SIF,DWKA_WEBID FROM DWKA WHERE DWKA_SIF = ?";
                                commandv.Parameters.Clear();
                                commandv.Parameters.AddWithValue("?", vlv_rod);
                                using (OleDbDataReader readerv = commandv.ExecuteReader())
                                {
                                    if (readerv.HasRows == true)
                                    {
                                        while (readerv.Read())
                                        {
                                            vlvp_webid = Convert.ToUInt32(readerv["DWKA_WEBID"]);
                                        }
                                    }
                                }
                            }
                        }
                        readerx.Close();
                    }
                }
                catch { }

                // The image lookup runs only when DWKA_PICTURE is not empty; otherwise the image
                // name and URL stay empty.
                if (vlw_picture != "")
                {
                    try
                    {
                        // Images are keyed by "DWKA:" plus the code and sorted by position, so the
                        // loop ends holding the path of the row with the highest DIMG_POZ.
                        commandimg.CommandText = "SELECT DIMG_ART,DIMG_POZ,DIMG_PUT FROM DIMG WHERE DIMG_ART = ? ORDER BY DIMG_POZ";
                        commandimg.Parameters.Clear();
                        commandimg.Parameters.AddWithValue("?", "DWKA:" + pvar_dwka_sif);
                        using (OleDbDataReader readerimg = commandimg.ExecuteReader())
                        {
                            if (readerimg.HasRows == true)
                            {
                                while (readerimg.Read())
                                {
                                    string image_file = readerimg["DIMG_PUT"].ToString() ?? "";
                                    FileInfo fileinfo = new FileInfo(image_file);
                                    vlw_extension = fileinfo.Extension;
                                    vlw_imageurl_file = image_file;
                                    // The shop URL is built from the code and the local file's
                                    // extension. Code "A1" with ".jpg" gives
                                    // {Url}/wp-content/uploads/selmero/category/A1/A1.jpg.
                                    vlw_imageurl_http = WooCommerce_RestApi_Url + "/wp-content/uploads/selmero/category/" + pvar_dwka_sif + "/" + pvar_dwka_sif + vlw_extension;
                                }
                            }
                            readerimg.Close();
                        }
                    }
                    catch { }
                }

                // A nonzero stored shop id means the category already exists in the shop; zero
                // sends it down the create branch.
                if (vlv_webid != 0)
                {
                    try
                    {
                        //AŽURIRAJ
                        var var_wc_category = wc.Category.Get(vlv_webid).GetAwaiter().GetResult();
                        // The image name holds the local file path, so a different path triggers
                        // an update. A shop category with no image counts as a different one.
                        if (var_wc_category.name != vlv_naz
                        || var_wc_category.parent != vlvp_webid
                        || var_wc_category.menu_order != vlv_weborder
                        || var_wc_category.image?.name != vlw_imageurl_file)
                        {
                            // When any one of the four fields differs, all four are rewritten, and
                            // the image object is replaced as a whole.
                            var_wc_category.name = vlv_naz;
                            var_wc_category.parent = vlvp_webid;
                            var_wc_category.menu_order = vlv_weborder;
                            var_wc_category.image = new WooCommerceNET.WooCommerce.v2.ProductCategoryImage
                            {
                                name = vlw_imageurl_file,
                                src = vlw_imageurl_http,
                            };
                            wc.Category.Update(vlv_webid, var_wc_category).GetAwaiter().GetResult();
                        }
                        // DWKA_AKT = 1 deletes the shop category with force set, after any update
                        // has run; the local row keeps its DWKA_WEBID.
                        if (vlv_akt == 1)
                        {
                            //obrisi ali ga NECE u recikliranje
                            wc.Category.Delete(vlv_webid, true).GetAwaiter().GetResult();
                        }
                        // Reached only when the fetch, the optional update and the optional delete
                        // all returned without throwing.
                        result = 1;
                    }
                    catch { }
                }
                else
                {
                    try
                    {
                        //DODAJ
                        var newCategory = new WooCommerceNET.WooCommerce.v3.ProductCategory();
                        newCategory.name = vlv_naz;
                        newCategory.parent = vlvp_webid;
                        newCategory.menu_order = vlv_weborder;
                        newCategory.image = new WooCommerceNET.WooCommerce.v2.ProductCategoryImage
                        {
                            name = vlw_imageurl_file,
                            src = vlw_imageurl_http,
                        };
                        // The shop may return a slug different from the one sent, so the slug it
                        // returns is what gets stored.
                        newCategory.slug = vlv_webslug;
                        var var_wc_category = wc.Category.Add(newCategory).GetAwaiter().GetResult();
                        vlv_webid = Convert.ToUInt32(var_wc_category.id);
                        // Padding to 120 characters and then cutting back caps the slug at 120: a
                        // 130-character slug keeps its first 120 characters, while "tools" stays
                        // "tools". A null slug throws here, so nothing is written back and the
                        // result stays 0.
                        vlv_webslug = var_wc_category.slug.ToString() + new string(' ', 120);
                        vlv_webslug = (vlv_webslug.Substring(0, 120)).TrimEnd();

                        if (vlv_webid != 0)
                        {
                            //update nakon dodavanja
                            query = "";
                            query += @"UPDATE DWKA ";
                            // The shop id is placed in the SQL text as a number, while the slug
                            // and the code are bound to the ? placeholders, which OLE DB fills by
                            // position in the order they are added.
                            query += @"SET DWKA_WEBID = " + vlv_webid.ToString() + ", ";
                            query += @"DWKA_WEBSLUG = ? ";
                            query += @"WHERE DWKA_SIF = ?";
                            command.CommandText = query;
                            command.Parameters.Clear();
                            command.Parameters.AddWithValue("?", vlv_webslug);
                            command.Parameters.AddWithValue("?", vlv_sif);
                            command.ExecuteNonQuery();
                        }
                        result = 1;
                    }
                    catch
                    {
                    }
                }
            }

            if (pvar_call == 2)
            {
                // Pages of ten are fetched, and the page number rises after each non-empty page
                // until an empty one ends the loop. Nothing in this branch is caught, so a failing
                // request or SQL statement ends the method with an exception.
                var parameters = new Dictionary<string, string>();
                parameters.Add("per_page", "10");
                int page = 1;
                parameters.Add("page", page.ToString());
                bool quit = false;
                while (!quit)
                {
                    List<ProductCategory> var_wc_categories = wc.Category.GetAll(parameters).GetAwaiter().GetResult();
                    if (var_wc_categories.Count > 0)
                    {
                        foreach (var wc_category in var_wc_categories)
                        {
                            // The shop id becomes the local code of a new row, and the parent's
                            // shop id becomes its parent code, so a top-level category gets "0".
                            vlv_sif = Convert.ToString(wc_category.id);
                            // The name is capped at 120 characters in the same way as the slug.
                            vlv_naz = wc_category.name + new string(' ', 120);
                            vlv_naz = vlv_naz.Substring(0, 120).TrimEnd();
                            vlv_rod = Convert.ToString(wc_category.parent);
                            vlv_nivo = "0";
                            vlw_picture = "";
                            vlv_weborder = Convert.ToInt32(wc_category.menu_order);
                            vlv_webslug = wc_category.slug ?? "";
                            vlv_webid = Convert.ToUInt32(wc_category.id);


                            // Rows are matched by DWKA_WEBID rather than by code, so rows first
                            // created by call 1 under their own codes are found through their shop
                            // id.
                            commandx.CommandText = "SELECT * FROM DWKA WHERE DWKA_WEBID = " + vlv_webid.ToString() + "";
                            commandx.Parameters.Clear();
                            using (OleDbDataReader readerx = commandx.ExecuteReader())
                            {
                                if (readerx.HasRows == true)
                                {
                                    // An existing row only has its name, order and slug refreshed;
                                    // its parent, picture and active flag are left unchanged.
                                    query = "";
                                    query += @"UPDATE DWKA SET ";
                                    query += @"DWKA_NAZ = ?, ";
                                    query += @"DWKA_WEBORDER = " + vlv_weborder.ToString() + ", ";
                                    query += @"DWKA_WEBSLUG = ? ";
                                    query += @"WHERE DWKA_WEBID = " + vlv_webid.ToString() + "";
                                    command.CommandText = query;
                                    command.Parameters.Clear();
                                    command.Parameters.AddWithValue("?", vlv_naz);
                                    command.Parameters.AddWithValue("?", vlv_webslug);
                                    command.ExecuteNonQuery();
                                }
                                else
                                {
                                    // A new row gets level 0, an empty picture, active flag 0 and
                                    // empty user and timestamp text. The five placeholders take
                                    // code, name, parent, picture and slug in that order, with the
                                    // level, order and id written into the SQL text between them.
                                    query = "";
                                    query += @"INSERT INTO DWKA ";
                                    query += @"(DWKA_SIF,DWKA_NAZ,DWKA_ROD,DWKA_NIVO,DWKA_PICTURE,DWKA_WEBORDER,DWKA_WEBSLUG,DWKA_WEBID,DWKA_AKT,DWKA_USR,DWKA_TIMESTAMP) ";
                                    query += @"VALUES ";
                                    query += @"(?,?,?,"
                                            + "" + vlv_nivo + ",?," + vlv_weborder + ",?," + vlv_webid + "," + "0" + ",'','')";
                                    command.CommandText = query;
                                    command.Parameters.Clear();
                                    command.Parameters.AddWithValue("?", vlv_sif);
                                    command.Parameters.AddWithValue("?", vlv_naz);
                                    command.Parameters.AddWithValue("?", vlv_rod);
                                    command.Parameters.AddWithValue("?", vlw_picture);
                                    command.Parameters.AddWithValue("?", vlv_webslug);
                                    command.ExecuteNonQuery();
                                }
                                readerx.Close();
                            }
                        }
                        page++;
                        parameters["page"] = page.ToString();
                    }
                    else
                    {
                        quit = true;
                    }
                }
                result = 1;
            }
            // Only the main connection is closed explicitly; both connections are still disposed
            // by their using declarations when the method returns.
            conn.Close();
            return result;
        }

    }
}
