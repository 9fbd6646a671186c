/*
 * Keeps two local tables in step with a WooCommerce shop through its REST API: DWOZ rows hold
 * product tags, and DPOR rows hold tax classes and rates. Each public method opens its own OLE DB
 * connection and builds a WCObject aimed at the shop's wc/v3 endpoint. The pvar_call argument
 * picks the direction. With 1, one row chosen by its code is pushed to the shop, and the id and
 * slug the shop assigns are written back to that row. With 2, the shop's records are read and
 * local rows are filled or linked. Remote calls block on their tasks, and a second command on the
 * same connection writes while a reader is still open.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using WooCommerceNET;
using WooCommerceNET.WooCommerce.v3;

namespace CalroTec.COM
{
    public partial class CentralniInformacijskiSustavCOM
    {

        /// <summary>
        /// Returns 0 when mode 1 finds no row or every shop step for its rows throws, and for any
        /// pvar_call other than 1 or 2. Otherwise it returns 1. Shop errors in mode 1 are caught
        /// per step. Database errors, conversion errors and a failing tag listing in mode 2 leave
        /// the method.
        /// </summary>
        public int SinkProductTagCOM(int pvar_call, string pvar_dwoz_sif)
        {
            WCObject wc = new WCObject(new RestAPI(WooCommerce_RestApi_Url + "/wp-json/wc/v3/", WooCommerce_RestApi_PublicKey, WooCommerce_RestApi_SecretKey));

            int wl_result = 0;
            string wl_query = "";


            string wl_dwoz_sif, wl_dwoz_naz, wl_dwoz_webslug;

            int wl_dwoz_vzr, wl_dwoz_akt;
            DateTime wl_dwoz_vod, wl_dwoz_vdo;

            uint wl_dwoz_webid;

            // DateTime.Today has no time part, so the date window is compared by whole days. With
            // VOD on day 1 and VDO on day 10, day 10 is still inside the window, and from day 11
            // VDO < today sends the tag to be deleted.
            DateTime wl_danas = DateTime.Today;

            using OleDbConnection wl_DWoz_dbConnection = new OleDbConnection();
            // Any provider value other than "MSSQL" selects a Jet database file, which takes only
            // a data source and a database password.
            if (DBDAT_PROVIDER == "MSSQL")
                wl_DWoz_dbConnection.ConnectionString = "Provider=SQLOLEDB;" +
                                                     "Data Source=" + DBDAT_DATASOURCE + ";" +
                                                     "Initial Catalog=" + DBDAT_INITCATALOG + ";" +
                                                     "User ID=" + DBDAT_USERNAME + ";" +
                                                     "Password=" + DBDAT_PASSWORD + ";";
            else
                wl_DWoz_dbConnection.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;" +
                                                     "Data Source=" + DBDAT_DATASOURCE + ";" +
                                                     "Jet OLEDB:Database Password=" + DBDAT_PASSWORD + ";";

            // The using declaration disposes the connection whenever the method leaves, including
            // on an exception, so the explicit Close at the end runs only on a normal return.
            wl_DWoz_dbConnection.Open();

            // This one command does every write in the method. Each use replaces CommandText and
            // clears Parameters first. OLE DB binds ? placeholders by position, not by name, so
            // the AddWithValue calls must follow the order of the ? marks in the text.
            OleDbCommand wl_DWoz_dbCommand = new OleDbCommand();
            wl_DWoz_dbCommand.Connection = wl_DWoz_dbConnection;
            wl_DWoz_dbCommand.CommandType = System.Data.CommandType.Text;


            if (pvar_call == 1)
            {
                using (OleDbCommand wl_DWoz_SynNew_dbCommand = new OleDbCommand())
                {
                    wl_DWoz_SynNew_dbCommand.Connection = wl_DWoz_dbConnection;
                    wl_DWoz_SynNew_dbCommand.CommandType = System.Data.CommandType.Text;

                    // Several rows sharing the code each run the loop body in turn, so each one
                    // may touch the shop.
                    wl_DWoz_SynNew_dbCommand.CommandText = "SELECT * FROM DWOZ WHERE DWOZ_SIF = ? ORDER BY DWOZ_SIF";
                    wl_DWoz_SynNew_dbCommand.Parameters.AddWithValue("@DWOZ_SIF", pvar_dwoz_sif ?? "");

                    using (OleDbDataReader wl_DWoz_SynNew_dataReader = wl_DWoz_SynNew_dbCommand.ExecuteReader())
                    {

                        if (wl_DWoz_SynNew_dataReader.HasRows)
                        {
                            while (wl_DWoz_SynNew_dataReader.Read())
                            {

                                wl_dwoz_sif = (wl_DWoz_SynNew_dataReader["DWOZ_SIF"] == null) ? "" : wl_DWoz_SynNew_dataReader["DWOZ_SIF"].ToString();

                                wl_dwoz_naz = (wl_DWoz_SynNew_dataReader["DWOZ_NAZ"] == null) ? "" : wl_DWoz_SynNew_dataReader["DWOZ_NAZ"].ToString();

                                // These conversions sit outside any try, so a value Convert cannot
                                // handle ends the whole call rather than just skipping the row.
                                wl_dwoz_vzr = Convert.ToInt32(wl_DWoz_SynNew_dataReader["DWOZ_VZR"]);
                                // The date window applies only when DWOZ_VZR is 1. For any other
                                // value both dates are set to today and are never used to delete.
                                if (wl_dwoz_vzr == 1)
                                {
                                    wl_dwoz_vod = Convert.ToDateTime(wl_DWoz_SynNew_dataReader["DWOZ_VOD"]);
                                    wl_dwoz_vdo = Convert.ToDateTime(wl_DWoz_SynNew_dataReader["DWOZ_VDO"]);
                                }
                                else
                                {
                                    wl_dwoz_vod = DateTime.Today;
                                    wl_dwoz_vdo = DateTime.Today;
                                }

                                wl_dwoz_akt = Convert.ToInt32(wl_DWoz_SynNew_dataReader["DWOZ_AKT"]);

                                wl_dwoz_webid = Convert.ToUInt32(wl_DWoz_SynNew_dataReader["DWOZ_WEBID"]);
                                wl_dwoz_webslug = (wl_DWoz_SynNew_dataReader["DWOZ_WEBSLUG"] == null) ? "" : wl_DWoz_SynNew_dataReader["DWOZ_WEBSLUG"].ToString();


                                // A nonzero DWOZ_WEBID means the row is already linked to a shop
                                // tag, so the tag is fetched and maintained rather than created.
                                if (wl_dwoz_webid != 0)
                                {
                                    try
                                    {

                                        // If fetching the tag throws, the catch below skips every
                                        // later step for this row, including the DWOZ_AKT update
                                        // and any delete.
                                        var tag_old = wc.Tag.Get(wl_dwoz_webid).GetAwaiter().GetResult();

                                        if (wl_dwoz_vzr == 1)
                                        {
                                            // The tag is deleted when today is before VOD or after
                                            // VDO. For example, VOD on day 5 with today on day 3
                                            // deletes it, and so does VDO on day 2 with today on
                                            // day 3.
                                            if (wl_dwoz_vod > wl_danas || wl_dwoz_vdo < wl_danas)
                                            {
                                                //*** delete product tag
                                                wc.Tag.Delete(wl_dwoz_webid, true).GetAwaiter().GetResult();
                                                // The tag is gone, so the AKT delete below is not
                                                // sent again.
                                                wl_dwoz_akt = 0;
                                            }

                                            // This runs for every row with DWOZ_VZR 1 that gets
                                            // this far, whether or not the tag was just deleted.
                                            // It sets DWOZ_AKT to 1 for all rows carrying this
                                            // code.
                                            wl_query = "";
                                            wl_query += "UPDATE DWOZ ";
                                            wl_query += "SET DWOZ_AKT = 1 ";
                                            wl_query = wl_query + "WHERE DWOZ_SIF = ?";

                                            wl_DWoz_dbCommand.CommandText = wl_query;
                                            wl_DWoz_dbCommand.Parameters.Clear();
                                            wl_DWoz_dbCommand.Parameters.AddWithValue("@DWOZ_SIF", wl_dwoz_sif);
                                            wl_DWoz_dbCommand.ExecuteNonQuery();
                                        }
                                        else
                                        {
                                            // When DWOZ_VZR is not 1, only the name is
                                            // synchronised. The fetched tag object is sent back
                                            // with just its name replaced, and nothing is sent
                                            // when the names already match.
                                            if (tag_old.name != wl_dwoz_naz)
                                            {
                                                //*** update product tag
                                                tag_old.name = wl_dwoz_naz;
                                                wc.Tag.Update(wl_dwoz_webid, tag_old).GetAwaiter().GetResult();
                                            }
                                        }

                                        // wl_dwoz_akt still holds the value read before the UPDATE
                                        // above, unless the date window deleted the tag. A row
                                        // marked active in this call therefore only has its tag
                                        // deleted on a later call.
                                        if (wl_dwoz_akt == 1)
                                        {
                                            //*** delete product tag
                                            wc.Tag.Delete(wl_dwoz_webid, true).GetAwaiter().GetResult();
                                        }

                                        // Reached only when every shop call above succeeded. One
                                        // successful row is enough for the method to report 1.
                                        wl_result = 1;

                                    }

                                    catch
                                    {
                                        //*** do nothing
                                    }

                                }



                                // wl_dwoz_webid is not changed in the branch above, so exactly one
                                // of the two branches runs for each row.
                                if (wl_dwoz_webid == 0)
                                {

                                    try

                                    {


                                        // A new tag takes its name and slug from the row. The slug
                                        // the shop returns is the one stored back.
                                        var tag_new = new ProductTag();

                                        tag_new.name = wl_dwoz_naz;
                                        tag_new.slug = wl_dwoz_webslug;

                                        var tag = wc.Tag.Add(tag_new).GetAwaiter().GetResult();

                                        wl_dwoz_webid = Convert.ToUInt32(tag.id);

                                        // Padding with 120 spaces, cutting to 120 characters and
                                        // trimming keeps at most 120 characters. For example,
                                        // "abc" comes back as "abc", and a 130-character slug
                                        // keeps its first 120.
                                        wl_dwoz_webslug = tag.slug.ToString() + new string(' ', 120); wl_dwoz_webslug = wl_dwoz_webslug.Substring(0, 120).TrimEnd();

                                        // If the shop returns id 0, nothing is written back. The
                                        // row stays unlinked, and the next mode 1 call adds a tag
                                        // again.
                                        if (wl_dwoz_webid != 0)
                                        {
                                            wl_query = "";
                                            wl_query += "UPDATE DWOZ ";
                                            // The id is a uint, so it is inlined as plain digits.
                                            // The slug and the code go through ? parameters in
                                            // that order.
                                            wl_query = wl_query + "SET DWOZ_WEBID = " + wl_dwoz_webid.ToString() + ", ";
                                            wl_query = wl_query + "DWOZ_WEBSLUG = ? ";
                                            wl_query = wl_query + "WHERE DWOZ_SIF = ?";

                                            wl_DWoz_dbCommand.CommandText = wl_query;
                                            wl_DWoz_dbCommand.Parameters.Clear();
                                            wl_DWoz_dbCommand.Parameters.AddWithValue("@DWOZ_WEBSLUG", wl_dwoz_webslug);
                                            wl_DWoz_dbCommand.Parameters.AddWithValue("@DWOZ_SIF", wl_dwoz_sif);
                                            wl_DWoz_dbCommand.ExecuteNonQuery();
                                        }

                                        // Set only after the tag was added and any write-back
                                        // finished without an exception.
                                        wl_result = 1;

                                    }

                                    catch
                                    {
                                        //*** do nothing
                                    }


                                }

                            }
                        }

                        // Closing the reader ends its result set before the command and connection
                        // are disposed.
                        wl_DWoz_SynNew_dataReader.Close();
                    }
                }
            }


            if (pvar_call == 2)
            {
                // Tags are fetched ten per page, starting from page 1. The dictionary is reused
                // and only "page" changes between requests.
                var parameters = new Dictionary<string, string>();
                parameters.Add("per_page", "10");
                parameters.Add("page", "1");

                bool wl_isLast = false;


                while (wl_isLast == false)
                {

                    // This listing is outside any try, so a failing request ends the method with
                    // an exception.
                    var tags = wc.Tag.GetAll(parameters).GetAwaiter().GetResult();

                    if (tags.Count > 0)
                    {
                        foreach (var tag in tags)
                        {

                            // The shop id, written as text, becomes the code of any row inserted
                            // for this tag.
                            wl_dwoz_sif = System.Convert.ToString(tag.id);

                            // Names are cut to 40 characters and slugs to 120 by the same pad, cut
                            // and trim step. A null name concatenates as empty and ends up "".
                            wl_dwoz_naz = tag.name + new string(' ', 40); wl_dwoz_naz = wl_dwoz_naz.Substring(0, 40).TrimEnd();

                            wl_dwoz_webslug = tag.slug + new string(' ', 120); wl_dwoz_webslug = wl_dwoz_webslug.Substring(0, 120).TrimEnd();

                            wl_dwoz_webid = System.Convert.ToUInt32(tag.id);

                            using (OleDbCommand wl_DWoz_SynNew_dbCommand = new OleDbCommand())
                            {
                                wl_DWoz_SynNew_dbCommand.Connection = wl_DWoz_dbConnection;
                                wl_DWoz_SynNew_dbCommand.CommandType = System.Data.CommandType.Text;

                                // Local rows are matched to shop tags by DWOZ_WEBID, not by code.
                                // A row created in mode 1 is therefore found again here through
                                // its stored id.
                                wl_DWoz_SynNew_dbCommand.CommandText = "SELECT * FROM DWOZ WHERE DWOZ_WEBID = " + wl_dwoz_webid.ToString();


                                using (OleDbDataReader wl_DWoz_SynNew_dataReader = wl_DWoz_SynNew_dbCommand.ExecuteReader())
                                {
                                    if (wl_DWoz_SynNew_dataReader.HasRows)
                                    {
                                        // A linked row gets only its name and slug refreshed.
                                        // DWOZ_SIF and DWOZ_AKT stay as they are.
                                        wl_query = "";
                                        wl_query += "UPDATE DWOZ SET ";
                                        wl_query = wl_query + "DWOZ_NAZ = ?, ";
                                        wl_query = wl_query + "DWOZ_WEBSLUG = ? ";
                                        wl_query = wl_query + "WHERE DWOZ_WEBID = " + wl_dwoz_webid.ToString();

                                        wl_DWoz_dbCommand.CommandText = wl_query;
                                        wl_DWoz_dbCommand.Parameters.Clear();
                                        wl_DWoz_dbCommand.Parameters.AddWithValue("@DWOZ_NAZ", wl_dwoz_naz);
                                        wl_DWoz_dbCommand.Parameters.AddWithValue("@DWOZ_WEBSLUG", wl_dwoz_webslug);
                                        wl_DWoz_dbCommand.ExecuteNonQuery();
                                    }

                                    else
                                    {
                                        // An unknown tag becomes a new row with DWOZ_AKT 0, so the
                                        // DWOZ_AKT check in mode 1 does not delete it. The user
                                        // and timestamp columns get empty strings.
                                        wl_query = "";
                                        wl_query += "INSERT INTO DWOZ ";
                                        wl_query += "(DWOZ_SIF,DWOZ_NAZ,DWOZ_WEBSLUG,DWOZ_WEBID,DWOZ_AKT,DWOZ_USR,DWOZ_TIMESTAMP) ";
                                        wl_query += "VALUES ";
                                        wl_query = wl_query + "(?,?,?," + wl_dwoz_webid.ToString() + ",0,'','')";

                                        wl_DWoz_dbCommand.CommandText = wl_query;
                                        wl_DWoz_dbCommand.Parameters.Clear();
                                        // These three values bind, in order, to the three ? marks
                                        // for DWOZ_SIF, DWOZ_NAZ and DWOZ_WEBSLUG.
                                        wl_DWoz_dbCommand.Parameters.AddWithValue("@DWOZ_SIF", wl_dwoz_sif);
                                        wl_DWoz_dbCommand.Parameters.AddWithValue("@DWOZ_NAZ", wl_dwoz_naz);
                                        wl_DWoz_dbCommand.Parameters.AddWithValue("@DWOZ_WEBSLUG", wl_dwoz_webslug);
                                        wl_DWoz_dbCommand.ExecuteNonQuery();
                                    }

                                    wl_DWoz_SynNew_dataReader.Close();                                    
                                }
                            }

                        }


                        // The page number is advanced only after a non-empty page. Pages 1, 2, 3
                        // and so on are requested until one comes back empty.
                        int wl_page = Convert.ToInt32(parameters["page"]);
                        wl_page++;
                        parameters["page"] = wl_page.ToString();


                    }

                    else

                    {
                        // For 25 tags, pages 1 to 3 return 10, 10 and 5 tags, and page 4 returns
                        // none, so four requests are made.
                        wl_isLast = true;
                    }


                } //*** wl_isLast

                // Mode 2 reports 1 whenever paging finishes, even when there were no tags.
                wl_result = 1;

            } //*** pvar_call = 2


            // The Close and the return are reached only when nothing above threw. The using
            // declaration still disposes the connection in every case.
            wl_DWoz_dbConnection.Close();
            return wl_result;


        } //*** SinkProductTagCOM




        /// <summary>
        /// Every normal return gives 1, whatever the mode and whether or not a row was found. In
        /// mode 1 the shop steps each catch their own errors. Database and conversion errors, and a
        /// failing rate listing in mode 2, leave the method.
        /// </summary>
        public int SinkTaxCOM(int pvar_call, string pvar_dpor_sif)
        {

            WCObject wc = new WCObject(new RestAPI(WooCommerce_RestApi_Url+"/wp-json/wc/v3/", WooCommerce_RestApi_PublicKey, WooCommerce_RestApi_SecretKey));

            string wl_dpor_sif, wl_dpor_naz, wl_dpor_webslug;

            decimal wl_dpor_iznos;

            int wl_dpor_webid;
            int wl_dpor_akt;


            string wl_query = "";


            using OleDbConnection wl_DPor_dbConnection = new OleDbConnection();
            if (DBDAT_PROVIDER == "MSSQL")
                wl_DPor_dbConnection.ConnectionString = "Provider=SQLOLEDB;" +
                                                     "Data Source=" + DBDAT_DATASOURCE + ";" +
                                                     "Initial Catalog=" + DBDAT_INITCATALOG + ";" +
                                                     "User ID=" + DBDAT_USERNAME + ";" +
                                                     "Password=" + DBDAT_PASSWORD + ";";
            else
                wl_DPor_dbConnection.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;" +
                                                     "Data Source=" + DBDAT_DATASOURCE + ";" +
                                                     "Jet OLEDB:Database Password=" + DBDAT_PASSWORD + ";";

            wl_DPor_dbConnection.Open();

            OleDbCommand wl_DPor_dbCommand = new OleDbCommand();
            wl_DPor_dbCommand.Connection = wl_DPor_dbConnection;
            wl_DPor_dbCommand.CommandType = System.Data.CommandType.Text;



            if (pvar_call == 1)

            {
                // The row is read through a command of its own: wl_DPor_dbCommand writes DPOR_WEBID
                // and DPOR_WEBSLUG while this reader is open.
                OleDbCommand wl_DPor_SynNew_dbCommand = new OleDbCommand();
                wl_DPor_SynNew_dbCommand.Connection = wl_DPor_dbConnection;
                wl_DPor_SynNew_dbCommand.CommandType = System.Data.CommandType.Text;
                // Several DPOR rows with the same code are each processed in turn, and each
                // repeats every listing below.
                wl_DPor_SynNew_dbCommand.CommandText = "SELECT * FROM DPOR WHERE DPOR_SIF = ? ORDER BY DPOR_SIF";
                wl_DPor_SynNew_dbCommand.Parameters.AddWithValue("@DPOR_SIF", pvar_dpor_sif ?? "");

                using (OleDbDataReader wl_DPor_SynNew_dataReader = wl_DPor_SynNew_dbCommand.ExecuteReader())

                {
                    if (wl_DPor_SynNew_dataReader.HasRows)

                    {
                        while (wl_DPor_SynNew_dataReader.Read())

                        {
                            wl_dpor_sif = (wl_DPor_SynNew_dataReader["DPOR_SIF"] == null) ? "" : wl_DPor_SynNew_dataReader["DPOR_SIF"].ToString();
                            wl_dpor_naz = (wl_DPor_SynNew_dataReader["DPOR_NAZ"] == null) ? "" : wl_DPor_SynNew_dataReader["DPOR_NAZ"].ToString();
                            // The tax percentage comes from DPOR_SP1 and is used only when a new
                            // rate has to be created.
                            wl_dpor_iznos = Convert.ToDecimal(wl_DPor_SynNew_dataReader["DPOR_SP1"]);

                            wl_dpor_akt = Convert.ToInt32(wl_DPor_SynNew_dataReader["DPOR_AKT"]);

                            // The stored DPOR_WEBID is replaced by the id of a matching or newly
                            // created rate before being written back.
                            wl_dpor_webid = Convert.ToInt32(wl_DPor_SynNew_dataReader["DPOR_WEBID"]);
                            wl_dpor_webslug = (wl_DPor_SynNew_dataReader["DPOR_WEBSLUG"] == null) ? "" : wl_DPor_SynNew_dataReader["DPOR_WEBSLUG"].ToString();

                            int wl_find_rate = 0;
                            int wl_find = 0;

                            //*** find tax class
                            try
                            {

                                // A tax class matches when its name equals the code. If several
                                // match, the last one's slug is kept. If listing the classes
                                // throws, wl_find stays 0 and a new class is tried.
                                var taxClasses = wc.TaxClass.GetAll().GetAwaiter().GetResult();

                                if (taxClasses.Count > 0)
                                {
                                    foreach (var cls in taxClasses)
                                    {
                                        if (cls.name == wl_dpor_sif)
                                        {
                                            wl_find = 1;
                                            wl_dpor_webslug = cls.slug;
                                        }
                                    }
                                }
                            }
                            catch
                            {
                                //*** do nothing
                            }

                            // A new class uses the code as both name and slug. The slug the shop
                            // returns replaces wl_dpor_webslug. If the add throws, the slug read
                            // from DPOR is kept for the rate steps.
                            if (wl_find == 0)
                            {

                                try

                                {
                                    //*** new tax class                                       
                                    var taxClass = new WooCommerceNET.WooCommerce.v3.TaxClass();

                                    taxClass.name = wl_dpor_sif;
                                    taxClass.slug = wl_dpor_sif;

                                    wl_dpor_webslug = wc.TaxClass.Add(taxClass).GetAwaiter().GetResult().slug;

                                }

                                catch
                                {
                                    //*** error
                                }

                            }



                            // update apropriate tax rate according to tax slug (tax class)
                            try

                            {

                                // A rate matches only when its name equals the code and its class
                                // equals the slug chosen above. Each match writes its id to DPOR,
                                // so with several matches the last one's id is what remains.
                                var taxRates = wc.TaxRate.GetAll().GetAwaiter().GetResult();
                                if (taxRates.Count > 0)
                                {
                                    foreach (var tx in taxRates)
                                    {
                                        if (tx.name == wl_dpor_sif && tx._class == wl_dpor_webslug)
                                        {
                                            //*** update
                                            wl_find_rate = 1;
                                            wl_dpor_webid = System.Convert.ToInt32(tx.id);

                                            //*** write web_id, slug to dpor
                                            if (wl_dpor_webid != 0)
                                            {
                                                wl_query = "";
                                                wl_query += "UPDATE DPOR ";
                                                // The id is an int and is inlined as digits. The
                                                // slug and the code bind to the two ? marks in that
                                                // order.
                                                wl_query = wl_query + "SET DPOR_WEBID = " + wl_dpor_webid.ToString() + ", ";
                                                wl_query = wl_query + "DPOR_WEBSLUG = ? ";
                                                wl_query = wl_query + "WHERE DPOR_SIF = ?";

                                                wl_DPor_dbCommand.CommandText = wl_query;
                                                wl_DPor_dbCommand.Parameters.Clear();
                                                wl_DPor_dbCommand.Parameters.AddWithValue("@DPOR_WEBSLUG", wl_dpor_webslug ?? "");
                                                wl_DPor_dbCommand.Parameters.AddWithValue("@DPOR_SIF", wl_dpor_sif);
                                                wl_DPor_dbCommand.ExecuteNonQuery();
                                            }
                                        }

                                    }

                                }

                            }
                            catch
                            {
                                //*** rates unknown: create none
                                wl_find_rate = -1;
                            }


                            // Not reached when listing the rates threw, so a rate that already
                            // exists is not created a second time.
                            if (wl_find_rate == 0)
                            {

                                try
                                {
                                    //*** tax rate missing - prepare new tax rate before insert

                                    var taxRate = new WooCommerceNET.WooCommerce.v3.TaxRate();

                                    // Every rate created here has country HR, and both compound
                                    // and shipping set to true.
                                    taxRate.country = "HR";
                                    taxRate.name = wl_dpor_sif;
                                    // decimal.ToString uses the current culture, so the comma is
                                    // replaced to send a dot separator. For example, 25.00 shown
                                    // as "25,00" is sent as "25.00".
                                    taxRate.rate = wl_dpor_iznos.ToString().Replace(",", ".");
                                    taxRate._class = wl_dpor_webslug;
                                    taxRate.compound = true;
                                    taxRate.shipping = true;

                                    // The id of the created rate becomes DPOR_WEBID. An id of 0
                                    // leaves the row unchanged, so the rate would be looked for
                                    // again on the next call.
                                    wl_dpor_webid = System.Convert.ToInt32(wc.TaxRate.Add(taxRate).GetAwaiter().GetResult().id);

                                    //*** write web_id, slug to dpor
                                    if (wl_dpor_webid != 0)
                                    {
                                        wl_query = "";
                                        wl_query += "UPDATE DPOR ";
                                        wl_query = wl_query + "SET DPOR_WEBID = " + wl_dpor_webid.ToString() + ", ";
                                        wl_query = wl_query + "DPOR_WEBSLUG = ? ";

                                        wl_query = wl_query + "WHERE DPOR_SIF = ?";

                                        wl_DPor_dbCommand.CommandText = wl_query;
                                        wl_DPor_dbCommand.Parameters.Clear();
                                        wl_DPor_dbCommand.Parameters.AddWithValue("@DPOR_WEBSLUG", wl_dpor_webslug ?? "");
                                        wl_DPor_dbCommand.Parameters.AddWithValue("@DPOR_SIF", wl_dpor_sif);
                                        wl_DPor_dbCommand.ExecuteNonQuery();
                                    }

                                }

                                catch
                                {
                                    //*** error
                                }

                            }

                        }

                    }

                    // Ends the DPOR result set before the command's work for this call is done.
                    wl_DPor_SynNew_dataReader.Close();

                }


            }



            if (pvar_call == 2)

            {

                // One listing request with no paging parameters is made, outside any try, so a
                // failing request ends the method.
                var taxRates = wc.TaxRate.GetAll().GetAwaiter().GetResult();


                if (taxRates.Count > 0)

                {
                    foreach (var tx in taxRates)
                    {

                        // In this direction a rate is linked to local rows by its name, which is
                        // compared with DPOR_SIF.
                        wl_dpor_sif = tx.name.ToString() ?? "";
                        wl_dpor_webid = System.Convert.ToInt32(tx.id);

                        using (OleDbCommand wl_DPor_SynNew_dbCommand = new OleDbCommand())

                        {

                            wl_DPor_SynNew_dbCommand.Connection = wl_DPor_dbConnection;

                            wl_DPor_SynNew_dbCommand.CommandType = System.Data.CommandType.Text;


                            // Only rows with this code that are still unlinked (DPOR_WEBID 0) are
                            // looked at.
                            wl_DPor_SynNew_dbCommand.CommandText = "SELECT * FROM DPOR WHERE DPOR_SIF = ? AND DPOR_WEBID = 0";
                            wl_DPor_SynNew_dbCommand.Parameters.AddWithValue("@DPOR_SIF", wl_dpor_sif);


                            using (OleDbDataReader wl_DPor_SynNew_dataReader = wl_DPor_SynNew_dbCommand.ExecuteReader())

                            {
                                if (wl_DPor_SynNew_dataReader.HasRows)

                                {

                                    wl_query = "";

                                    wl_query += "UPDATE DPOR SET ";

                                    // The UPDATE filters on DPOR_SIF alone, so every row with that
                                    // code gets the id. Once written, those rows no longer match
                                    // WEBID = 0, so a later rate with the same name leaves them
                                    // alone and the first rate in the list wins.
                                    wl_query = wl_query + "DPOR_WEBID = " + wl_dpor_webid.ToString() + " ";

                                    wl_query = wl_query + "WHERE DPOR_SIF = ?";


                                    wl_DPor_dbCommand.CommandText = wl_query;

                                    wl_DPor_dbCommand.Parameters.Clear();

                                    wl_DPor_dbCommand.Parameters.AddWithValue("@DPOR_SIF", wl_dpor_sif);

                                    wl_DPor_dbCommand.ExecuteNonQuery();
                                }

                                // The reader is closed before the next rate reuses the command
                                // text and parameters.
                                wl_DPor_SynNew_dataReader.Close();


                            }

                        }

                    }

                }

            }


            wl_DPor_dbConnection.Close();
            // The result does not depend on what happened above.
            return 1;



        } //*** SinkTaxCOM


    }


}
