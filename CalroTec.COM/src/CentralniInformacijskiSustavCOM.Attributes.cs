/*
 * Synchronises product attributes and their terms between a local OLE DB database (tables DWAT and
 * DWAP) and a WooCommerce store through its REST API, in the direction chosen by pvar_call. With 1
 * it pushes a single DWAT row to the store, creating or renaming the store attribute and writing
 * the new store id and slug back. It then does the same for that attribute's DWAP term rows within
 * a timestamp range. With 2 it pages through every store attribute and each attribute's terms,
 * updating or inserting matching DWAT and DWAP rows keyed by store id. One connection serves the
 * whole call, and one shared command, DBDATExecCommand, carries every write.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Microsoft.Win32;
using WooCommerceNET;
using WooCommerceNET.WooCommerce.v3;

namespace CalroTec.COM
{
    [ComVisible(true)]
    public partial class CentralniInformacijskiSustavCOM
    {
        /// <summary>
        /// Returns 1 when at least one store or database step succeeded in mode 1, or when mode 2
        /// ran to the end, and 0 otherwise; any pvar_call other than 1 or 2 just opens and closes
        /// the connection and returns 0. In mode 1, pvar_dwat_sif names the DWAT row, and the two
        /// timestamp strings bound the DWAP rows included, both ends inclusive.
        /// </summary>
        public int SinkProductAttributeCOM(int pvar_call = 0, string pvar_dwat_sif = "", string pvar_dwap_timestamp_od = "", string pvar_dwap_timestamp_do = "", int pvar_korisnikid = 0)
        {

            // The client is built on every call, before the mode is checked, from the store base
            // URL with the v3 REST path appended and the configured key pair. Every call on it
            // below is awaited synchronously with GetAwaiter().GetResult(), so the method blocks
            // until the store answers.
            WCObject wc_Api = new WCObject(new RestAPI(WooCommerce_RestApi_Url + "/wp-json/wc/v3/", WooCommerce_RestApi_PublicKey, WooCommerce_RestApi_SecretKey, true));

            //CONNECTION
            var result = 0;
            // One buffer reused for every SQL statement; each block resets it to empty before
            // building its own text.
            var sql_command = "";

            // These locals are shared between the sections below. In mode 1, dwat_webid filled by
            // the attribute section is the parent id the term section passes to the store, so if
            // no DWAT row matched it is still 0 there.
            var dwat_sif = "";
            var dwat_naz = "";
            var dwat_akt = 0;
            // 0 is the marker for a record not yet linked to the store.
            uint dwat_webid = 0;
            var dwat_webslug = "";

            var dwap_term = "";
            var dwap_nterm = "";
            uint dwap_webid = 0;
            var dwap_webslug = "";

            using (OleDbConnection DBDAT = new OleDbConnection())
            {
                // "MSSQL" selects the SQL Server OLE DB provider with server, catalog and login;
                // any other value opens a Jet database file at DBDAT_DATASOURCE with only a
                // database password.
                if (DBDAT_PROVIDER == "MSSQL")
                {
                    DBDAT.ConnectionString = "Provider=SQLOLEDB;Data Source=" + DBDAT_DATASOURCE + ";Initial Catalog=" + DBDAT_INITCATALOG + ";User ID=" + DBDAT_USERNAME + ";Password=" + DBDAT_PASSWORD + ";";
                }
                else
                {
                    DBDAT.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + DBDAT_DATASOURCE + ";Jet OLEDB:Database Password=" + DBDAT_PASSWORD + ";";
                }

                // Opened once for the whole call; the using block disposes it even when an
                // uncaught exception leaves the method.
                DBDAT.Open();

                // Shared by every UPDATE and INSERT while a reader on another command is still
                // open; its parameter list is cleared before each use.
                var DBDATExecCommand = new OleDbCommand();
                DBDATExecCommand.Connection = DBDAT;
                DBDATExecCommand.CommandType = CommandType.Text;

                //EXEC
                if (pvar_call == 1) //SINGLE ATTRIBUTE ONLY
                {
                    // OLE DB binds the ? placeholders by position, not by the @ names given to
                    // AddWithValue, so parameters must be added in the order the placeholders
                    // appear.
                    using (OleDbCommand DBDATCommand = new OleDbCommand())
                    {
                        sql_command = "";
                        sql_command = sql_command + "SELECT * FROM DWAT WHERE ";
                        sql_command = sql_command + "DWAT_SIF = ? ";
                        sql_command = sql_command + "ORDER BY DWAT_SIF";

                        DBDATCommand.Connection = DBDAT;
                        DBDATCommand.CommandType = CommandType.Text;
                        DBDATCommand.CommandText = sql_command;
                        // A null code becomes an empty string, which then matches only a DWAT row
                        // whose code is empty.
                        DBDATCommand.Parameters.AddWithValue("@DWAT_SIF", pvar_dwat_sif ?? "");

                        using (var DBDATReader = DBDATCommand.ExecuteReader())
                        {
                            if (DBDATReader.HasRows)
                            {
                                // If several rows share the code, each is processed in turn and
                                // the last one's store id is what the term section uses.
                                while (DBDATReader.Read())
                                {
                                    dwat_sif = DBDATReader["DWAT_SIF"]?.ToString() ?? "";
                                    dwat_naz = DBDATReader["DWAT_NAZ"]?.ToString() ?? "";
                                    // Convert.ToInt32 and ToUInt32 throw on DBNull or on values
                                    // out of range (a negative DWAT_WEBID, for example), and these
                                    // reads sit outside the try blocks, so such a row ends the
                                    // whole call with an exception.
                                    dwat_akt = System.Convert.ToInt32(DBDATReader["DWAT_AKT"]);
                                    dwat_webid = System.Convert.ToUInt32(DBDATReader["DWAT_WEBID"]);
                                    dwat_webslug = DBDATReader["DWAT_WEBSLUG"]?.ToString() ?? "";

                                    // An already linked attribute is fetched from the store and
                                    // renamed only when the stored name differs from DWAT_NAZ.
                                    // When DWAT_AKT is 1 it is then removed from the store with
                                    // the force flag set.
                                    if (dwat_webid != 0)
                                    {
                                        try
                                        {
                                            var selected_ProductAttribute = wc_Api.Attribute.Get(dwat_webid).GetAwaiter().GetResult();
                                            if (selected_ProductAttribute.name != dwat_naz)
                                            {
                                                selected_ProductAttribute.name = dwat_naz;

                                                wc_Api.Attribute.Update(dwat_webid, selected_ProductAttribute).GetAwaiter().GetResult();
                                            }

                                            if (dwat_akt == 1)
                                            {
                                                wc_Api.Attribute.Delete(dwat_webid, true).GetAwaiter().GetResult();
                                            }

                                            // Reached only when every store call in the block
                                            // succeeded; the empty catch swallows any failure,
                                            // leaving result unchanged and moving on to the next
                                            // row.
                                            result = 1;
                                        }
                                        catch { }

                                    }

                                    // A separate if rather than else: the branch above never
                                    // changes dwat_webid, so a row takes exactly one of the two
                                    // paths.
                                    if (dwat_webid == 0)
                                    {
                                        try
                                        {
                                            // The new store attribute takes DWAT_NAZ as its name
                                            // and the stored slug, so an empty DWAT_WEBSLUG leaves
                                            // the slug to the store.
                                            var newWooProductAttribute = new ProductAttribute();
                                            newWooProductAttribute.name = dwat_naz;
                                            newWooProductAttribute.slug = dwat_webslug;

                                            var createdWooAttribute = wc_Api.Attribute.Add(newWooProductAttribute).GetAwaiter().GetResult();
                                            dwat_webid = System.Convert.ToUInt32(createdWooAttribute.id);
                                            // Padding with 120 spaces before Substring(0, 120)
                                            // keeps Substring from throwing on short slugs, and
                                            // TrimEnd removes the padding again. Example: "color"
                                            // becomes "color" plus 120 spaces, is cut to 120
                                            // characters and trimmed back to "color"; a
                                            // 150-character slug keeps its first 120.
                                            dwat_webslug = createdWooAttribute.slug.ToString() + new string(' ', 120);
                                            dwat_webslug = dwat_webslug.Substring(0, 120).TrimEnd();

                                            //torvevan connection update
                                            if (dwat_webid != 0)
                                            {
                                                sql_command = "";
                                                sql_command = sql_command + "UPDATE DWAT ";
                                                // The id is a uint, so only digits are concatenated
                                                // into the SQL; slug and code go through positional
                                                // parameters in placeholder order.
                                                sql_command = sql_command + "SET DWAT_WEBID = " + dwat_webid.ToString() + ", ";
                                                sql_command = sql_command + "DWAT_WEBSLUG = ? ";
                                                sql_command = sql_command + "WHERE DWAT_SIF = ?";

                                                DBDATExecCommand.CommandText = sql_command;
                                                // Without Clear, parameters left from an earlier
                                                // statement would stay at the front of the list and
                                                // shift every positional binding.
                                                DBDATExecCommand.Parameters.Clear();
                                                DBDATExecCommand.Parameters.AddWithValue("@DWAT_WEBSLUG", dwat_webslug);
                                                DBDATExecCommand.Parameters.AddWithValue("@DWAT_SIF", dwat_sif);
                                                DBDATExecCommand.ExecuteNonQuery();
                                            }

                                            result = 1;
                                        }
                                        catch { }
                                    }
                                }
                            }
                            DBDATReader.Close();
                        }
                    }

                    //SINGLE ATTRIBUTE TERMS
                    using (OleDbCommand DBDATCommand = new OleDbCommand())
                    {
                        // Selects the DWAP rows of the requested attribute whose DWAP_TIMESTAMP
                        // lies between the two bounds, inclusive, ordered by attribute and term.
                        // The LEFT JOIN brings the parent DWAT columns onto each term row.
                        sql_command = "";
                        sql_command = sql_command + "SELECT * FROM DWAP ";
                        sql_command = sql_command + "LEFT JOIN DWAT ON DWAP.DWAP_ATR = DWAT.DWAT_SIF WHERE ";
                        sql_command = sql_command + "DWAP.DWAP_ATR = ? AND ";
                        sql_command = sql_command + "DWAP.DWAP_TIMESTAMP >= ? AND ";
                        sql_command = sql_command + "DWAP.DWAP_TIMESTAMP <= ? ";
                        sql_command = sql_command + "ORDER BY DWAP.DWAP_ATR,DWAP.DWAP_TERM";

                        DBDATCommand.Connection = DBDAT;
                        DBDATCommand.CommandType = CommandType.Text;
                        DBDATCommand.CommandText = sql_command;
                        // Order must match the placeholders: attribute code, lower timestamp,
                        // upper timestamp. The bounds are passed as strings and compared by the
                        // database against DWAP_TIMESTAMP.
                        DBDATCommand.Parameters.AddWithValue("@DWAP_ATR", pvar_dwat_sif ?? "");
                        DBDATCommand.Parameters.AddWithValue("@DWAP_TIMESTAMP_OD", pvar_dwap_timestamp_od ?? "");
                        DBDATCommand.Parameters.AddWithValue("@DWAP_TIMESTAMP_DO", pvar_dwap_timestamp_do ?? "");

                        using (var DBDATReader = DBDATCommand.ExecuteReader())
                        {
                            if (DBDATReader.HasRows)
                            {
                                while (DBDATReader.Read())
                                {

                                    //ATTRIBUTE
                                    var DWAP_ATR = DBDATReader["DWAP_ATR"]?.ToString();
                                    //TERM
                                    dwap_term = DBDATReader["DWAP_TERM"]?.ToString() ?? "";
                                    dwap_nterm = DBDATReader["DWAP_NTERM"]?.ToString() ?? "";
                                    dwap_webid = System.Convert.ToUInt32(DBDATReader["DWAP_WEBID"]);
                                    dwap_webslug = DBDATReader["DWAP_WEBSLUG"]?.ToString() ?? "";

                                    //HIERARCHY PARENT
                                    var dwap_rodatr1 = DBDATReader["DWAP_RODATR1"]?.ToString();
                                    var dwap_rodterm1 = DBDATReader["DWAP_RODTERM1"]?.ToString();

                                    var dwap_rodatr2 = DBDATReader["DWAP_RODATR2"]?.ToString();
                                    var dwap_rodterm2 = DBDATReader["DWAP_RODTERM2"]?.ToString();

                                    // With the LEFT JOIN, these DWAT columns are DBNull when no
                                    // DWAT row matches, and Convert.ToInt32 then throws outside
                                    // the try blocks.
                                    var dwat_rodind1 = System.Convert.ToInt32(DBDATReader["DWAT_RODIND1"]);
                                    var dwat_rodatr1 = DBDATReader["DWAT_RODATR1"]?.ToString();
                                    var dwat_rodind2 = System.Convert.ToInt32(DBDATReader["DWAT_RODIND2"]);
                                    var dwat_rodatr2 = DBDATReader["DWAT_RODATR2"]?.ToString();

                                    // For a linked term, the store term is fetched by term id
                                    // under the attribute id taken from the first section, and
                                    // renamed only when its name differs from DWAP_NTERM.
                                    if (dwap_webid != 0)
                                    {
                                        try
                                        {
                                            var selected_ProductAttributeTerm = wc_Api.Attribute.Terms.Get(dwap_webid, dwat_webid).GetAwaiter().GetResult();
                                            if (selected_ProductAttributeTerm.name != dwap_nterm)
                                            {
                                                selected_ProductAttributeTerm.name = dwap_nterm;

                                                wc_Api.Attribute.Terms.Update(dwap_webid, selected_ProductAttributeTerm, dwat_webid).GetAwaiter().GetResult();
                                            }

                                            result = 1;
                                        }
                                        catch { }
                                    }

                                    // An unlinked term is created under store attribute dwat_webid
                                    // with DWAP_NTERM as name and the stored slug. The id and the
                                    // slug, cut to 120 characters as for attributes, are written
                                    // back.
                                    if (dwap_webid == 0)
                                    {
                                        try
                                        {
                                            var newWooProductAttributeTerm = new ProductAttributeTerm();
                                            newWooProductAttributeTerm.name = dwap_nterm;
                                            newWooProductAttributeTerm.slug = dwap_webslug;

                                            var createdWooTermAttribute = wc_Api.Attribute.Terms.Add(newWooProductAttributeTerm, dwat_webid).GetAwaiter().GetResult();
                                            dwap_webid = System.Convert.ToUInt32(createdWooTermAttribute.id);
                                            dwap_webslug = createdWooTermAttribute.slug.ToString() + new string(' ', 120);
                                            dwap_webslug = dwap_webslug.Substring(0, 120).TrimEnd();

                                            //torvevan connection update
                                            if (dwap_webid != 0)
                                            {
                                                // Keyed by attribute code plus term code, so only
                                                // this term row gets the new store id and slug.
                                                sql_command = "";
                                                sql_command = sql_command + "UPDATE DWAP SET ";
                                                sql_command = sql_command + "DWAP_WEBID = " + dwap_webid.ToString() + ", ";
                                                sql_command = sql_command + "DWAP_WEBSLUG = ? WHERE ";
                                                sql_command = sql_command + "DWAP_ATR = ? AND ";
                                                sql_command = sql_command + "DWAP_TERM = ?";

                                                DBDATExecCommand.CommandText = sql_command;
                                                DBDATExecCommand.Parameters.Clear();
                                                DBDATExecCommand.Parameters.AddWithValue("@DWAP_WEBSLUG", dwap_webslug);
                                                // Bound from the same pvar_dwat_sif the select
                                                // filtered on, rather than from the row, so the key
                                                // matches the query's attribute.
                                                DBDATExecCommand.Parameters.AddWithValue("@DWAP_ATR", pvar_dwat_sif ?? "");
                                                DBDATExecCommand.Parameters.AddWithValue("@DWAP_TERM", dwap_term);
                                                DBDATExecCommand.ExecuteNonQuery();
                                            }

                                            result = 1;
                                        }
                                        catch { }

                                    }

                                }
                            }
                            DBDATReader.Close();
                        }
                    }

                }

                // Mode 2 pulls from the store. Attributes are requested 100 per page, and the page
                // number rises until a page comes back empty. Example: 230 attributes give pages
                // 1, 2 and 3 with 100, 100 and 30 entries, and the empty page 4 ends the loop.
                if (pvar_call == 2)
                {
                    //GET ALL ATTRIBUTES
                    var getproductattributestoconnection_filter = new Dictionary<string, string>();
                    getproductattributestoconnection_filter.Add("per_page", "100");
                    var getproductattributestoconnection_page = 1;
                    getproductattributestoconnection_filter.Add("page", getproductattributestoconnection_page.ToString());

                    var getproductattributestoconnection_finish = false;
                    while (getproductattributestoconnection_finish == false)
                    {
                        // Unlike mode 1 there is no try here, so any API or database error ends
                        // the call with an exception before result is set.
                        List<ProductAttribute> selectedEntities = wc_Api.Attribute.GetAll(getproductattributestoconnection_filter).GetAwaiter().GetResult();
                        if (selectedEntities.Count > 0)
                        {
                            foreach (ProductAttribute selectedEntity in selectedEntities)
                            {
                                // Imported rows get the store id as their DWAT code. The name is
                                // cut to 40 characters and the slug to 120, using the same
                                // pad-then-Substring method as mode 1. Example: a 55-character
                                // name keeps its first 40.
                                dwat_sif = System.Convert.ToString(selectedEntity.id);
                                dwat_naz = selectedEntity.name + new string(' ', 40);
                                dwat_naz = dwat_naz.Substring(0, 40).TrimEnd();
                                dwat_webslug = selectedEntity.slug + new string(' ', 120);
                                dwat_webslug = dwat_webslug.Substring(0, 120).TrimEnd();
                                dwat_webid = System.Convert.ToUInt32(selectedEntity.id);

                                using (OleDbCommand DBDATCommand = new OleDbCommand())
                                {
                                    DBDATCommand.Connection = DBDAT;
                                    DBDATCommand.CommandType = CommandType.Text;
                                    // Matching is by DWAT_WEBID, not by code, so a row linked in
                                    // mode 1 under its own code is updated here rather than
                                    // duplicated; the uint id puts only digits into the SQL.
                                    DBDATCommand.CommandText = "SELECT * FROM DWAT WHERE DWAT_WEBID = " + dwat_webid.ToString();
                                    using (var DBDATReader = DBDATCommand.ExecuteReader())
                                    {
                                        if (DBDATReader.HasRows)
                                        {
                                            // An existing row only has its name and slug
                                            // refreshed; its code, DWAT_AKT and hierarchy columns
                                            // stay as they are.
                                            sql_command = "";
                                            sql_command = sql_command + "UPDATE DWAT SET ";
                                            sql_command = sql_command + "DWAT_NAZ = ?, ";
                                            sql_command = sql_command + "DWAT_WEBSLUG = ? WHERE ";
                                            sql_command = sql_command + "DWAT_WEBID = " + dwat_webid.ToString();

                                            DBDATExecCommand.CommandText = sql_command;
                                            DBDATExecCommand.Parameters.Clear();
                                            DBDATExecCommand.Parameters.AddWithValue("@DWAT_NAZ", dwat_naz);
                                            DBDATExecCommand.Parameters.AddWithValue("@DWAT_WEBSLUG", dwat_webslug);
                                            DBDATExecCommand.ExecuteNonQuery();
                                        }
                                        else
                                        {
                                            // New rows get the code, name and slug from parameters
                                            // and the store id as a literal. The two hierarchy
                                            // indicators and DWAT_AKT are set to 0, while the
                                            // hierarchy attributes, DWAT_USR and DWAT_TIMESTAMP
                                            // are set to empty strings.
                                            sql_command = "";
                                            sql_command = sql_command + "INSERT INTO DWAT ";
                                            sql_command = sql_command + "(DWAT_SIF,";
                                            sql_command = sql_command + "DWAT_NAZ,";
                                            sql_command = sql_command + "DWAT_WEBSLUG,";
                                            sql_command = sql_command + "DWAT_WEBID,";
                                            sql_command = sql_command + "DWAT_RODIND1,";
                                            sql_command = sql_command + "DWAT_RODATR1,";
                                            sql_command = sql_command + "DWAT_RODIND2,";
                                            sql_command = sql_command + "DWAT_RODATR2,";
                                            sql_command = sql_command + "DWAT_AKT,";
                                            sql_command = sql_command + "DWAT_USR,";
                                            sql_command = sql_command + "DWAT_TIMESTAMP) ";
                                            sql_command = sql_command + "VALUES ";
                                            sql_command = sql_command + "(?,";
                                            sql_command = sql_command + "?,";
                                            sql_command = sql_command + "?,";
                                            sql_command = sql_command + dwat_webid.ToString() + ",";
                                            sql_command = sql_command + "0,";
                                            sql_command = sql_command + "'',";
                                            sql_command = sql_command + "0,";
                                            sql_command = sql_command + "'',";
                                            sql_command = sql_command + "0,";
                                            sql_command = sql_command + "'',";
                                            sql_command = sql_command + "'')";

                                            DBDATExecCommand.CommandText = sql_command;
                                            DBDATExecCommand.Parameters.Clear();
                                            DBDATExecCommand.Parameters.AddWithValue("@DWAT_SIF", dwat_sif ?? "");
                                            DBDATExecCommand.Parameters.AddWithValue("@DWAT_NAZ", dwat_naz);
                                            DBDATExecCommand.Parameters.AddWithValue("@DWAT_WEBSLUG", dwat_webslug);
                                            DBDATExecCommand.ExecuteNonQuery();
                                        }
                                        DBDATReader.Close();
                                    }
                                }

                                // ATTRIBUTE TERMS
                                var getproductattributetermstoconnection_filter = new Dictionary<string, string>();
                                getproductattributetermstoconnection_filter.Add("per_page", "100");
                                var getproductattributetermstoconnection_page = 1;
                                getproductattributetermstoconnection_filter.Add("page", getproductattributetermstoconnection_page.ToString());

                                var getproductattributetermstoconnection_finish = false;
                                while (getproductattributetermstoconnection_finish == false)
                                {
                                    // Terms are requested for the attribute by its store id, 100
                                    // per page, until an empty page ends the inner loop.
                                    List<ProductAttributeTerm> ProductAttributeTerms = wc_Api.Attribute.Terms.GetAll(selectedEntity.id, getproductattributetermstoconnection_filter).GetAwaiter().GetResult();
                                    if (ProductAttributeTerms.Count > 0)
                                    {
                                        foreach (ProductAttributeTerm productattributeterm in ProductAttributeTerms)
                                        {
                                            // The term's store id becomes its DWAP code, and its
                                            // name is cut to 40 characters. The slug is taken as
                                            // returned, with null becoming an empty string and no
                                            // length cut.
                                            dwap_term = System.Convert.ToString(productattributeterm.id);
                                            dwap_nterm = productattributeterm.name + new string(' ', 40);
                                            dwap_nterm = dwap_nterm.Substring(0, 40).TrimEnd();
                                            dwap_webslug = productattributeterm.slug ?? "";
                                            dwap_webid = System.Convert.ToUInt32(productattributeterm.id);

                                            using (OleDbCommand DBDATCommand = new OleDbCommand())
                                            {
                                                DBDATCommand.Connection = DBDAT;
                                                DBDATCommand.CommandType = CommandType.Text;
                                                // The lookup is by DWAP_WEBID alone, across all
                                                // attributes.
                                                DBDATCommand.CommandText = "SELECT * FROM DWAP WHERE DWAP_WEBID = " + dwap_webid.ToString();
                                                using (var DBDATReader = DBDATCommand.ExecuteReader())
                                                {
                                                    if (DBDATReader.HasRows)
                                                    {
                                                        // An existing term row only has its name and slug
                                                        // refreshed.
                                                        sql_command = "";
                                                        sql_command = sql_command + "UPDATE DWAP SET ";
                                                        sql_command = sql_command + "DWAP_NTERM = ?, ";
                                                        sql_command = sql_command + "DWAP_WEBSLUG = ? ";
                                                        sql_command = sql_command + "WHERE DWAP_WEBID = " + dwap_webid.ToString();

                                                        DBDATExecCommand.CommandText = sql_command;
                                                        DBDATExecCommand.Parameters.Clear();
                                                        DBDATExecCommand.Parameters.AddWithValue("@DWAP_NTERM", dwap_nterm);
                                                        DBDATExecCommand.Parameters.AddWithValue("@DWAP_WEBSLUG", dwap_webslug);
                                                        DBDATExecCommand.ExecuteNonQuery();
                                                    }
                                                    else
                                                    {
                                                        // DWAP_ATR receives dwat_sif, the parent attribute's
                                                        // store id set above, so imported terms point at the
                                                        // imported attribute's code. The parent hierarchy
                                                        // columns and DWAP_TIMESTAMP are set to empty
                                                        // strings.
                                                        sql_command = "";
                                                        sql_command = sql_command + "INSERT INTO DWAP ";
                                                        sql_command = sql_command + "(DWAP_ATR,";
                                                        sql_command = sql_command + "DWAP_TERM,";
                                                        sql_command = sql_command + "DWAP_NTERM,";
                                                        sql_command = sql_command + "DWAP_WEBSLUG,";
                                                        sql_command = sql_command + "DWAP_WEBID,";
                                                        sql_command = sql_command + "DWAP_RODATR1,";
                                                        sql_command = sql_command + "DWAP_RODTERM1,";
                                                        sql_command = sql_command + "DWAP_RODATR2,";
                                                        sql_command = sql_command + "DWAP_RODTERM2,";
                                                        sql_command = sql_command + "DWAP_TIMESTAMP) ";
                                                        sql_command = sql_command + "VALUES ";
                                                        sql_command = sql_command + "(?,";
                                                        sql_command = sql_command + "?,";
                                                        sql_command = sql_command + "?,";
                                                        sql_command = sql_command + "?,";
                                                        sql_command = sql_command + dwap_webid.ToString() + ",";
                                                        sql_command = sql_command + "'',";
                                                        sql_command = sql_command + "'',";
                                                        sql_command = sql_command + "'',";
                                                        sql_command = sql_command + "'',";
                                                        sql_command = sql_command + "'')";

                                                        DBDATExecCommand.CommandText = sql_command;
                                                        DBDATExecCommand.Parameters.Clear();
                                                        DBDATExecCommand.Parameters.AddWithValue("@DWAP_ATR", dwat_sif ?? "");
                                                        DBDATExecCommand.Parameters.AddWithValue("@DWAP_TERM", dwap_term ?? "");
                                                        DBDATExecCommand.Parameters.AddWithValue("@DWAP_NTERM", dwap_nterm);
                                                        DBDATExecCommand.Parameters.AddWithValue("@DWAP_WEBSLUG", dwap_webslug);
                                                        DBDATExecCommand.ExecuteNonQuery();
                                                    }
                                                    DBDATReader.Close();
                                                }
                                            }
                                        }
                                        // The next page is requested only after a non-empty page;
                                        // the dictionary entry is overwritten in place, and
                                        // per_page stays 100.
                                        getproductattributetermstoconnection_page = getproductattributetermstoconnection_page + 1;
                                        getproductattributetermstoconnection_filter["page"] = getproductattributetermstoconnection_page.ToString();
                                    }
                                    else
                                    {
                                        // An empty page is the only way out of the term loop.
                                        getproductattributetermstoconnection_finish = true;
                                    }
                                }
                            }

                            // The attribute page advances only after every attribute on the
                            // current page and all of its terms have been written.
                            getproductattributestoconnection_page = getproductattributestoconnection_page + 1;
                            getproductattributestoconnection_filter["page"] = getproductattributestoconnection_page.ToString();
                        }
                        else
                        {
                            getproductattributestoconnection_finish = true;
                        }

                    }

                    // Reached only when both paging loops finished without an exception.
                    result = 1;

                }

                // Closing here is followed by the using block's Dispose, which also runs when an
                // exception skips this line.
                DBDAT.Close();
            }

            // 0 or 1 as described above; exceptions not caught inside the method reach the caller
            // instead of a value.
            return result;
        }
    }
}
