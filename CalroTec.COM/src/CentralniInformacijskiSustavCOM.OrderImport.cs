/*
 * Imports one shop order from the WooCommerce REST API (v3) into the WEBZNAR header table and the
 * WEBPNAR line table over OLE DB. If a header with that number already exists, nothing is
 * imported. Otherwise, inside one transaction, the order is fetched, its text fields are cut to
 * fixed widths, the local partner is found in PART, the header is written, earlier lines are
 * deleted, and one line is written per product item, shipping line and fee line. Each line's tax
 * rate and net value come from the local DART, DPOR and DCIJ tables. One command object, with its
 * positional parameter list, runs every query and statement.
 */
using System;
using System.Data.OleDb;
using WooCommerceNET;
using WooCommerceNET.WooCommerce.v3;

namespace CalroTec.COM
{
    public partial class CentralniInformacijskiSustavCOM
    {
        /// <summary>
        /// Takes the shop order id, and pvar_product_jed, which is used only as the DCIJ_JED value
        /// in the price lookups. Returns 0, 1 or -1 as set below. Exceptions raised before the try
        /// block are not caught here and reach the caller: a negative id at the UInt32 conversion,
        /// or a failure to open the database.
        /// </summary>
        public int GetOrderCOM(string pvar_product_jed, int pvar_orderid)
        {
            // A new REST client is made on each call. The v3 route is appended to
            // WooCommerce_RestApi_Url, so that setting holds only the site part before /wp-json.
            // The public and secret keys are passed straight to RestAPI.
            RestAPI rest = new RestAPI(WooCommerce_RestApi_Url + "/wp-json/wc/v3/", WooCommerce_RestApi_PublicKey, WooCommerce_RestApi_SecretKey);
            WCObject wc = new WCObject(rest, null);

            // Stays 0 only on the early duplicate return. Every path through the try block
            // replaces it with 1 or -1.
            int function_return_value = 0;

            string stmt = "";
            // Convert.ToUInt32 throws OverflowException for a negative id before any connection is
            // opened. The value is then held as ulong and written as a numeric literal in the SQL
            // text.
            ulong orderid = Convert.ToUInt32(pvar_orderid);
            bool Exists = false;
            // Set from order.id after the fetch. The inserted header and line rows use it as
            // WEBZNAR_RBR and WEBPNAR_RBR. The existence checks, the UPDATE and the DELETE match
            // on orderid instead.
            int prijava = 0;
            DateTime datumPrijave = new DateTime();
            string vrijemePrijave = "";
            string korisnik = "";
            string parNaziv = "";
            string parTvrtka = "";
            string parAdresa = "";
            string parDrzava = "";
            string parZipCode = "";
            string parGrad = "";
            string parEmail = "";
            string parTelefon = "";
            string primaocRobe = "";
            string primaocRobaNaziv = "";
            string primaocRobaTvrtka = "";
            string primaocRobaAddress = "";
            string primaocRobaDrzava = "";
            string primaocRobaZip = "";
            string primaocRobaGrad = "";
            // The order total as returned by the shop. It is written twice in the header, to
            // WEBZNAR_VSP and to WEBZNAR_WEB_TOTAL.
            decimal ukupnaVrijednostSaPdv = 0;
            string vrstaPlacanja = "";
            string vrstaPlacanjaOpis = "";
            string napomenaIzDokumenta = "";
            string napomenaKupca = "";
            string oznakaTipaNarudzbe = "";
            string racunId = "";
            string prebaceniNarudzbaId = "";
            int stanje = 0;
            string usr = "";
            string timestamp = "";
            int parCustomerId = 0;
            string parBillIme = "";
            string parBillPrezime = "";
            string parBillTvrtka = "";
            string parBillAdresa1 = "";
            string parBillAdresa2 = "";
            string parBillDrzava = "";
            string parBillZupanija = "";
            string parBillZip = "";
            string parBillGrad = "";
            string parBillMail = "";
            string parBillTelMob = "";
            string parShipIme = "";
            string parShipPrezime = "";
            string parShipTvrtka = "";
            string parShipAdresa1 = "";
            string parShipAdresa2 = "";
            string parShipDrzava = "";
            string parShipZupanija = "";
            string parShipZip = "";
            string parShipGrad = "";
            string parMetodaPlacanja = "";
            string parMetodaNaziv = "";
            string parNacinPreuzimanja = "";
            string parOrderKey = "";
            string parOrderStatus = "";
            string parOrderDateCreated = "";
            string parOrderDateModified = "";
            string parOrderDateCompleted = "";
            string parOrderDatePaid = "";
            string parCurrency = "";
            string parCreatedVia = "";
            string parCartHash = "";

            // Line position counter shared by the product, shipping and fee loops and never reset
            // between them. An order with two items, one shipping line and one fee gets positions
            // 1, 2, 3 and 4.
            int Rbr = 0;
            string RpaVp = "";

            // The Rpa values are working fields for one WEBPNAR row. Each loop pass assigns every
            // one of them before its lookups, so no value from one line is carried into the next.
            string RpaSif = "";
            string RpaNaziv = "";
            string RpaJmAms = "";
            string RpaKat = "";
            decimal RpaPakAms = 0;
            string RpaPor = "";
            decimal RpaPorStp = 0;

            decimal RpaKol = 0;
            decimal RpaKolAms = 0;
            decimal RpaNc = 0;
            decimal RpaNv = 0;
            decimal RpaPcsp = 0;
            decimal RpaPvsp = 0;
            decimal RpaSmpr = 0;
            decimal RpaImpr = 0;
            decimal RpaCbp = 0;
            decimal RpaVbp = 0;
            decimal RpaCpn = 0;
            decimal RpaVpn = 0;
            decimal RpaIp = 0;
            decimal RpaCsp = 0;
            decimal RpaVsp = 0;
            decimal RpaPfc = 0;

            decimal RpaMpvsp = 0;
            decimal RpaMpip = 0;
            decimal RpaMpvbp = 0;

            int RpaWebId = 0;
            int RpaWebProductId = 0;
            string RpaWebTaxClass = "";
            int RpaWebTaxesId = 0;

            // Picks the OLE DB provider from DBDAT_PROVIDER. Only the exact text MSSQL selects
            // SQLOLEDB with a catalog and user login; any other value, empty included, selects the
            // Jet 4.0 provider with a database password. The same test later picks the DELETE
            // syntax for old lines.
            OleDbConnection DBConn = new OleDbConnection();
            if (DBDAT_PROVIDER == "MSSQL")
            {
                DBConn.ConnectionString = "Provider=SQLOLEDB;Data Source=" + DBDAT_DATASOURCE + ";Initial Catalog=" + DBDAT_INITCATALOG + ";User ID=" + DBDAT_USERNAME + ";Password=" + DBDAT_PASSWORD + ";";
            }
            else
            {
                DBConn.ConnectionString = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + DBDAT_DATASOURCE + ";Jet OLEDB:Database Password=" + DBDAT_PASSWORD + ";";
            }
            DBConn.Open();
            OleDbCommand DBComm = new OleDbCommand();
            DBComm.Connection = DBConn;
            DBComm.CommandType = System.Data.CommandType.Text;

            // Adds a positional parameter, turning null into an empty string, and returns its ?
            // marker. OLE DB binds ? markers by position, so parameters must be added in the same
            // order as their markers appear in the text. For that reason every statement is built
            // left to right with AddParam called inline, and Parameters.Clear() must run before a
            // new statement is built.
            string AddParam(string value)
            {
                DBComm.Parameters.AddWithValue("?", value ?? "");
                return "?";
            }

            // Any existing header with this number stops the import at once. The connection is
            // closed and 0 returned before a transaction is started or the shop is contacted; the
            // using block still disposes the reader on that return.
            DBComm.CommandText = "SELECT WEBZNAR_RBR,WEBZNAR_STA FROM WEBZNAR WHERE WEBZNAR_RBR = " + orderid.ToString();
            using (OleDbDataReader DBRead = DBComm.ExecuteReader())
            {
                if (DBRead.HasRows)
                {
                    DBConn.Close();
                    return function_return_value;
                }
                DBRead.Close();
            }

            // The header and its lines are written in one transaction, so a failure leaves no
            // header behind and a retry imports the whole order.
            DBComm.Transaction = DBConn.BeginTransaction();
            // Every later reader and statement runs on DBComm, which carries this transaction. OLE
            // DB refuses to execute a command on a connection with a pending local transaction
            // unless that command has the transaction set, so any added command object would need
            // it too.
            try
            {
                // Blocks until the shop returns the order. GetAwaiter().GetResult() rethrows the
                // original exception rather than an AggregateException. Any such failure lands in
                // the outer catch, which rolls back a transaction that has written nothing yet.
                var order = wc.Order.Get(orderid).GetAwaiter().GetResult();
                prijava = Convert.ToInt32(order.id);
                // The creation timestamp is kept twice: as a DateTime for the DAT columns, and as
                // 24-hour HH:mm:ss text, for example 14:05:09, for the TIME columns.
                datumPrijave = (DateTime)(order.date_created);
                vrijemePrijave = ((DateTime)(order.date_created)).ToString("HH:mm:ss");
                korisnik = "";
                // Each text field is fitted to its column the same way: append as many spaces as
                // the width, cut to that width, then trim the end. The padding keeps Substring
                // from throwing on short text, and a null part joins as empty text. A first name
                // Ab with a null last name becomes Ab plus a space, trimmed to Ab; a 90-character
                // name keeps its first 80.
                parNaziv = order.billing.first_name + " " + order.billing.last_name + new string(' ', 80);
                parNaziv = parNaziv.Substring(0, 80).TrimEnd();
                parTvrtka = order.billing.company + new string(' ', 80);
                parTvrtka = parTvrtka.Substring(0, 80).TrimEnd();

                // Both address lines are joined by one space and share 40 characters, so a long
                // first line pushes the second out. The separate WEB_BILLING_ADDRESS_1 and _2
                // columns below keep 40 characters for each line.
                parAdresa = order.billing.address_1 + " " + order.billing.address_2 + new string(' ', 40);
                parAdresa = parAdresa.Substring(0, 40).TrimEnd();

                parDrzava = order.billing.country + new string(' ', 3);
                parDrzava = parDrzava.Substring(0, 3).TrimEnd();

                parZipCode = order.billing.postcode + new string(' ', 5);
                // Only 5 characters of the postcode reach WEBZNAR_PPAR, so 12345-678 becomes
                // 12345. The same postcode is kept with 20 characters in parBillZip for
                // WEB_BILLING_POSTCODE.
                parZipCode = parZipCode.Substring(0, 5).TrimEnd();

                parGrad = order.billing.city + new string(' ', 40);
                parGrad = parGrad.Substring(0, 40).TrimEnd();

                parEmail = order.billing.email + new string(' ', 40);
                parEmail = parEmail.Substring(0, 40).TrimEnd();

                parTelefon = order.billing.phone + new string(' ', 40);
                parTelefon = parTelefon.Substring(0, 40).TrimEnd();

                string vrstaDostave = "";
                // The delivery kind comes from the first shipping line only. With no shipping
                // lines it stays empty, which does not equal local_pickup, so the recipient fields
                // are still filled.
                if (order.shipping_lines.Count > 0)
                {
                    vrstaDostave = order.shipping_lines[0].method_id.ToString();
                }
                // For local_pickup, the recipient name, company, address, country, postcode and
                // city keep their empty starting values and are written as empty header columns.
                // The WEB_SHIPPING columns below are filled from order.shipping either way.
                if (vrstaDostave != "local_pickup")
                {
                    primaocRobe = "";

                    primaocRobaNaziv = order.shipping.first_name + " " + order.shipping.last_name + new string(' ', 80);
                    primaocRobaNaziv = primaocRobaNaziv.Substring(0, 80).TrimEnd();

                    primaocRobaTvrtka = order.shipping.company + new string(' ', 80);
                    primaocRobaTvrtka = primaocRobaTvrtka.Substring(0, 80).TrimEnd();

                    primaocRobaAddress = order.shipping.address_1 + " " + order.shipping.address_2 + new string(' ', 40);
                    primaocRobaAddress = primaocRobaAddress.Substring(0, 40).TrimEnd();

                    primaocRobaDrzava = order.shipping.country + new string(' ', 3);
                    primaocRobaDrzava = primaocRobaDrzava.Substring(0, 3).TrimEnd();

                    primaocRobaZip = order.shipping.postcode + new string(' ', 5);
                    primaocRobaZip = primaocRobaZip.Substring(0, 5).TrimEnd();

                    primaocRobaGrad = order.shipping.city + new string(' ', 40);
                    primaocRobaGrad = primaocRobaGrad.Substring(0, 40).TrimEnd();

                }



                // Convert.ToDecimal returns 0 when the shop leaves the total null, so the header
                // then carries a zero total.
                ukupnaVrijednostSaPdv = Convert.ToDecimal(order.total);

                // The payment method code and title are each read twice with the same widths: once
                // for WEBZNAR_VPL and WEBZNAR_OPL, and once for the WEB_PAYMENT_METHOD columns.
                vrstaPlacanja = order.payment_method + new string(' ', 30);
                vrstaPlacanja = vrstaPlacanja.Substring(0, 30).TrimEnd();

                vrstaPlacanjaOpis = order.payment_method_title + new string(' ', 80);
                vrstaPlacanjaOpis = vrstaPlacanjaOpis.Substring(0, 80).TrimEnd();

                napomenaIzDokumenta = "";


                napomenaKupca = order.customer_note + new string(' ', 250);
                // The customer note keeps up to 250 characters, the widest text field in the
                // header.
                napomenaKupca = napomenaKupca.Substring(0, 250).TrimEnd();

                // oznakaTipaNarudzbe, racunId, prebaceniNarudzbaId, usr and timestamp are written
                // as empty text, and stanje as 0, on every import.
                oznakaTipaNarudzbe = "";

                racunId = "";
                prebaceniNarudzbaId = "";
                stanje = 0;
                usr = "";
                timestamp = "";
                // A customer id of 0 selects the e-mail match below instead of the PART_WEBID
                // match.
                parCustomerId = Convert.ToInt32(order.customer_id);
                // The WEB_BILLING and WEB_SHIPPING columns store each part on its own, with widths
                // that differ from the combined fields above. First and last names and the
                // postcode get 20 characters; company, address lines, city, state, country, e-mail
                // and phone get 40.
                parBillIme = order.billing.first_name + new string(' ', 20);
                parBillIme = parBillIme.Substring(0, 20).TrimEnd();

                parBillPrezime = order.billing.last_name + new string(' ', 20);
                parBillPrezime = parBillPrezime.Substring(0, 20).TrimEnd();

                parBillTvrtka = order.billing.company + new string(' ', 40);
                parBillTvrtka = parBillTvrtka.Substring(0, 40).TrimEnd();

                parBillAdresa1 = order.billing.address_1 + new string(' ', 40);
                parBillAdresa1 = parBillAdresa1.Substring(0, 40).TrimEnd();

                parBillAdresa2 = order.billing.address_2 + new string(' ', 40);
                parBillAdresa2 = parBillAdresa2.Substring(0, 40).TrimEnd();

                parBillGrad = order.billing.city + new string(' ', 40);
                parBillGrad = parBillGrad.Substring(0, 40).TrimEnd();

                parBillZupanija = order.billing.state + new string(' ', 40);
                parBillZupanija = parBillZupanija.Substring(0, 40).TrimEnd();

                parBillZip = order.billing.postcode + new string(' ', 20);
                parBillZip = parBillZip.Substring(0, 20).TrimEnd();

                parBillDrzava = order.billing.country + new string(' ', 40);
                parBillDrzava = parBillDrzava.Substring(0, 40).TrimEnd();

                parBillMail = order.billing.email + new string(' ', 40);
                parBillMail = parBillMail.Substring(0, 40).TrimEnd();

                parBillTelMob = order.billing.phone + new string(' ', 40);
                parBillTelMob = parBillTelMob.Substring(0, 40).TrimEnd();

                parShipIme = order.shipping.first_name + new string(' ', 20);
                parShipIme = parShipIme.Substring(0, 20).TrimEnd();

                parShipPrezime = order.shipping.last_name + new string(' ', 20);
                parShipPrezime = parShipPrezime.Substring(0, 20).TrimEnd();

                parShipTvrtka = order.shipping.company + new string(' ', 40);
                parShipTvrtka = parShipTvrtka.Substring(0, 40).TrimEnd();

                parShipAdresa1 = order.shipping.address_1 + new string(' ', 40);
                parShipAdresa1 = parShipAdresa1.Substring(0, 40).TrimEnd();

                parShipAdresa2 = order.shipping.address_2 + new string(' ', 40);
                parShipAdresa2 = parShipAdresa2.Substring(0, 40).TrimEnd();

                parShipGrad = order.shipping.city + new string(' ', 40);
                parShipGrad = parShipGrad.Substring(0, 40).TrimEnd();

                parShipZupanija = order.shipping.state + new string(' ', 40);
                parShipZupanija = parShipZupanija.Substring(0, 40).TrimEnd();

                parShipZip = order.shipping.postcode + new string(' ', 20);
                parShipZip = parShipZip.Substring(0, 20).TrimEnd();

                parShipDrzava = order.shipping.country + new string(' ', 40);
                parShipDrzava = parShipDrzava.Substring(0, 40).TrimEnd();


                parMetodaPlacanja = order.payment_method + new string(' ', 30);
                parMetodaPlacanja = parMetodaPlacanja.Substring(0, 30).TrimEnd();

                parMetodaNaziv = order.payment_method_title + new string(' ', 80);
                parMetodaNaziv = parMetodaNaziv.Substring(0, 80).TrimEnd();

                parNacinPreuzimanja = "";

                parOrderKey = order.order_key + new string(' ', 40);
                parOrderKey = parOrderKey.Substring(0, 40).TrimEnd();

                parOrderStatus = order.status + new string(' ', 20);
                parOrderStatus = parOrderStatus.Substring(0, 20).TrimEnd();

                // The four shop dates become text by string concatenation, which uses the current
                // culture's default DateTime format, and are cut to 20 characters. A null date
                // becomes empty text and is later written between quotes as an empty literal.
                parOrderDateCreated = order.date_created + new string(' ', 20);
                parOrderDateCreated = parOrderDateCreated.Substring(0, 20).TrimEnd();

                parOrderDateModified = order.date_modified + new string(' ', 20);
                parOrderDateModified = parOrderDateModified.Substring(0, 20).TrimEnd();

                parOrderDateCompleted = order.date_completed + new string(' ', 20);
                parOrderDateCompleted = parOrderDateCompleted.Substring(0, 20).TrimEnd();

                parOrderDatePaid = order.date_paid + new string(' ', 20);
                parOrderDatePaid = parOrderDatePaid.Substring(0, 20).TrimEnd();

                parCurrency = order.currency + new string(' ', 3);
                parCurrency = parCurrency.Substring(0, 3).TrimEnd();

                parCreatedVia = order.created_via + new string(' ', 50);
                parCreatedVia = parCreatedVia.Substring(0, 50).TrimEnd();

                parCartHash = order.cart_hash + new string(' ', 50);
                parCartHash = parCartHash.Substring(0, 50).TrimEnd();


                korisnik = "";

                try
                {
                    // Finds the local partner code for the order. Orders with a customer id are
                    // matched on PART_WEBID; the rest are matched on PART_EMA against the
                    // 40-character billing e-mail. If no row matches or the query throws, the
                    // empty catch leaves korisnik empty and primaocRobe as set above.
                    if (parCustomerId > 0)
                    {
                        DBComm.CommandText = "SELECT PART_SIF,PART_WEBID FROM PART WHERE PART_WEBID = " + parCustomerId.ToString();
                        using (OleDbDataReader DBReadA = DBComm.ExecuteReader())
                        {
                            if (DBReadA.HasRows)
                            {
                                while (DBReadA.Read())
                                {
                                    // With several matching rows, the last one read wins. A match
                                    // also sets primaocRobe to 001, for pickup orders as well.
                                    korisnik = DBReadA["PART_SIF"].ToString() ?? "";
                                    primaocRobe = "001";
                                }
                            }
                            DBReadA.Close();
                        }
                    }
                    else
                    {
                        // This is the first parameter on DBComm. It stays in the list until the
                        // Clear before the header check.
                        DBComm.CommandText = "SELECT PART_SIF,PART_EMA FROM PART WHERE PART_EMA = " + AddParam(parBillMail);
                        using (OleDbDataReader DBReadA = DBComm.ExecuteReader())
                        {
                            if (DBReadA.HasRows)
                            {
                                while (DBReadA.Read())
                                {
                                    korisnik = DBReadA["PART_SIF"].ToString() ?? "";
                                    primaocRobe = "001";
                                }
                            }
                            DBReadA.Close();
                        }
                    }
                }
                catch
                {
                }





                // The first shipping line's title, cut to 80 characters, goes into both the
                // document note and the shipping method title column. Without shipping lines both
                // stay empty.
                if (order.shipping_lines.Count > 0)
                {
                    napomenaIzDokumenta = order.shipping_lines[0].method_title.ToString() + new string(' ', 80);
                    napomenaIzDokumenta = napomenaIzDokumenta.Substring(0, 80).TrimEnd();

                    parNacinPreuzimanja = napomenaIzDokumenta;
                }



                Exists = false;
                // Removes the e-mail parameter left by the partner lookup. Without this it would
                // stay first in the list and shift every ? of the header statement built next by
                // one place.
                DBComm.Parameters.Clear();
                DBComm.CommandText = "SELECT WEBZNAR_RBR FROM WEBZNAR WHERE WEBZNAR_RBR = " + orderid.ToString();
                // This reader is closed by hand before the next statement. DBComm reuses the same
                // connection, and a reader still open on it would make the next execute fail.
                OleDbDataReader DBReadWebznar = DBComm.ExecuteReader();
                if (DBReadWebznar.HasRows)
                {
                    Exists = true;
                }
                DBReadWebznar.Close();

                // WEBZNAR
                if (Exists == true)
                {
                    // The UPDATE rewrites every header column in place with the freshly fetched
                    // values and keeps the row number. Old lines are removed separately in the
                    // WEBPNAR section.
                    stmt = "";
                    stmt += "UPDATE WEBZNAR SET ";
                    // The date is written as a quoted literal in month.day.year order, and the
                    // time as quoted HH:mm:ss text. Neither is a parameter, so neither takes a ?
                    // position.
                    stmt += "WEBZNAR_DAT = '" + datumPrijave.ToString("MM.dd.yyyy") + "',";
                    stmt += "WEBZNAR_TIME = '" + vrijemePrijave + "',";
                    // Each AddParam call fills the next parameter slot. Totals, status and
                    // customer id are written as literals and take no slot.
                    stmt += "WEBZNAR_PAR = " + AddParam(korisnik) + ",";
                    // Apostrophes are stripped from names, companies, addresses, cities and notes
                    // before they are bound, so a'b is stored as ab. Codes, e-mail and phone keep
                    // theirs.
                    stmt += "WEBZNAR_NPAR = " + AddParam(parNaziv.Replace("'", "")) + ",";
                    stmt += "WEBZNAR_OPAR = " + AddParam(parTvrtka.Replace("'", "")) + ",";
                    stmt += "WEBZNAR_UPAR = " + AddParam(parAdresa.Replace("'", "")) + ",";
                    stmt += "WEBZNAR_DPAR = " + AddParam(parDrzava) + ",";
                    stmt += "WEBZNAR_PPAR = " + AddParam(parZipCode) + ",";
                    stmt += "WEBZNAR_MPAR = " + AddParam(parGrad.Replace("'", "")) + ",";
                    stmt += "WEBZNAR_EPAR = " + AddParam(parEmail) + ",";
                    stmt += "WEBZNAR_TPAR = " + AddParam(parTelefon) + ",";
                    stmt += "WEBZNAR_PRI = " + AddParam(primaocRobe) + ",";
                    stmt += "WEBZNAR_NPRI = " + AddParam(primaocRobaNaziv.Replace("'", "")) + ",";
                    stmt += "WEBZNAR_OPRI = " + AddParam(primaocRobaTvrtka.Replace("'", "")) + ",";
                    stmt += "WEBZNAR_UPRI = " + AddParam(primaocRobaAddress.Replace("'", "")) + ",";
                    stmt += "WEBZNAR_DPRI = " + AddParam(primaocRobaDrzava) + ",";
                    stmt += "WEBZNAR_PPRI = " + AddParam(primaocRobaZip) + ",";
                    stmt += "WEBZNAR_MPRI = " + AddParam(primaocRobaGrad.Replace("'", "")) + ",";
                    // Decimal.ToString follows the current culture, so under a comma separator
                    // 125,50 is rewritten to 125.50 for the SQL text. The default format writes no
                    // group separators, so only the decimal mark changes.
                    stmt += "WEBZNAR_VSP = " + ukupnaVrijednostSaPdv.ToString().Replace(",", ".") + ",";
                    stmt += "WEBZNAR_VPL = " + AddParam(vrstaPlacanja) + ",";
                    stmt += "WEBZNAR_OPL = " + AddParam(vrstaPlacanjaOpis) + ",";
                    stmt += "WEBZNAR_NOTP = " + AddParam(napomenaIzDokumenta.Replace("'", "")) + ",";
                    stmt += "WEBZNAR_NAP = " + AddParam(napomenaKupca.Replace("'", "")) + ",";
                    stmt += "WEBZNAR_OTP = " + AddParam(oznakaTipaNarudzbe) + ",";
                    stmt += "WEBZNAR_RAC = " + AddParam(racunId) + ",";
                    stmt += "WEBZNAR_PIS = " + AddParam(prebaceniNarudzbaId) + ",";
                    stmt += "WEBZNAR_STA = " + stanje.ToString() + ",";
                    stmt += "WEBZNAR_USR = " + AddParam(usr) + ",";
                    stmt += "WEBZNAR_TIMESTAMP = " + AddParam(timestamp) + ",";
                    stmt += "WEBZNAR_WEB_CUSTOMER_ID = " + parCustomerId.ToString() + ",";
                    stmt += "WEBZNAR_WEB_BILLING_FIRST_NAME = " + AddParam(parBillIme.Replace("'", "")) + ",";
                    stmt += "WEBZNAR_WEB_BILLING_LAST_NAME = " + AddParam(parBillPrezime.Replace("'", "")) + ",";
                    stmt += "WEBZNAR_WEB_BILLING_COMPANY = " + AddParam(parBillTvrtka.Replace("'", "")) + ",";
                    stmt += "WEBZNAR_WEB_BILLING_ADDRESS_1 = " + AddParam(parBillAdresa1.Replace("'", "")) + ",";
                    stmt += "WEBZNAR_WEB_BILLING_ADDRESS_2 = " + AddParam(parBillAdresa2.Replace("'", "")) + ",";
                    stmt += "WEBZNAR_WEB_BILLING_CITY = " + AddParam(parBillGrad.Replace("'", "")) + ",";
                    stmt += "WEBZNAR_WEB_BILLING_STATE = " + AddParam(parBillZupanija.Replace("'", "")) + ",";
                    stmt += "WEBZNAR_WEB_BILLING_POSTCODE = " + AddParam(parBillZip) + ",";
                    stmt += "WEBZNAR_WEB_BILLING_COUNTRY = " + AddParam(parBillDrzava) + ",";
                    stmt += "WEBZNAR_WEB_BILLING_EMAIL = " + AddParam(parBillMail) + ",";
                    stmt += "WEBZNAR_WEB_BILLING_PHONE = " + AddParam(parBillTelMob) + ",";
                    stmt += "WEBZNAR_WEB_SHIPPING_FIRST_NAME = " + AddParam(parShipIme.Replace("'", "")) + ",";
                    stmt += "WEBZNAR_WEB_SHIPPING_LAST_NAME = " + AddParam(parShipPrezime.Replace("'", "")) + ",";
                    stmt += "WEBZNAR_WEB_SHIPPING_COMPANY = " + AddParam(parShipTvrtka.Replace("'", "")) + ",";
                    stmt += "WEBZNAR_WEB_SHIPPING_ADDRESS_1 = " + AddParam(parShipAdresa1.Replace("'", "")) + ",";
                    stmt += "WEBZNAR_WEB_SHIPPING_ADDRESS_2 = " + AddParam(parShipAdresa2.Replace("'", "")) + ",";
                    stmt += "WEBZNAR_WEB_SHIPPING_CITY = " + AddParam(parShipGrad.Replace("'", "")) + ",";
                    stmt += "WEBZNAR_WEB_SHIPPING_STATE = " + AddParam(parShipZupanija.Replace("'", "")) + ",";
                    stmt += "WEBZNAR_WEB_SHIPPING_POSTCODE = " + AddParam(parShipZip) + ",";
                    stmt += "WEBZNAR_WEB_SHIPPING_COUNTRY = " + AddParam(parShipDrzava) + ",";
                    stmt += "WEBZNAR_WEB_TOTAL = " + ukupnaVrijednostSaPdv.ToString().Replace(",", ".") + ",";
                    stmt += "WEBZNAR_WEB_PAYMENT_METHOD = " + AddParam(parMetodaPlacanja) + ",";
                    stmt += "WEBZNAR_WEB_PAYMENT_METHOD_TITLE = " + AddParam(parMetodaNaziv) + ",";
                    stmt += "WEBZNAR_WEB_SHIPPING_METHOD_TITLE = " + AddParam(parNacinPreuzimanja) + ",";
                    stmt += "WEBZNAR_WEB_ORDER_KEY = " + AddParam(parOrderKey) + ",";
                    stmt += "WEBZNAR_WEB_STATUS = " + AddParam(parOrderStatus) + ",";
                    // The culture-formatted date strings are placed between quotes in the SQL text
                    // itself rather than bound as parameters.
                    stmt += "WEBZNAR_WEB_DATE_CREATED = '" + parOrderDateCreated + "',";
                    stmt += "WEBZNAR_WEB_DATE_MODIFIED = '" + parOrderDateModified + "',";
                    stmt += "WEBZNAR_WEB_DATE_COMPLETED = '" + parOrderDateCompleted + "',";
                    stmt += "WEBZNAR_WEB_DATE_PAID = '" + parOrderDatePaid + "',";
                    stmt += "WEBZNAR_WEB_CURRENCY = " + AddParam(parCurrency) + ",";
                    stmt += "WEBZNAR_WEB_CREATED_VIA = " + AddParam(parCreatedVia) + ",";
                    stmt += "WEBZNAR_WEB_CART_HASH = " + AddParam(parCartHash) + " ";
                    // The row is matched by orderid, the requested number, not by prijava.
                    stmt += "WHERE WEBZNAR_RBR = " + orderid.ToString();

                    DBComm.CommandText = stmt;
                    DBComm.ExecuteNonQuery();

                }
                else
                {
                    stmt = "";
                    // The INSERT uses the UPDATE's columns in the same order, with WEBZNAR_RBR
                    // first. The values list must keep that order: values pair with columns by
                    // position, and ? markers pair with parameters by position.
                    stmt += "INSERT INTO WEBZNAR ";
                    stmt += "(";
                    stmt += "WEBZNAR_RBR,";
                    stmt += "WEBZNAR_DAT,";
                    stmt += "WEBZNAR_TIME,";
                    stmt += "WEBZNAR_PAR,";
                    stmt += "WEBZNAR_NPAR,";
                    stmt += "WEBZNAR_OPAR,";
                    stmt += "WEBZNAR_UPAR,";
                    stmt += "WEBZNAR_DPAR,";
                    stmt += "WEBZNAR_PPAR,";
                    stmt += "WEBZNAR_MPAR,";
                    stmt += "WEBZNAR_EPAR,";
                    stmt += "WEBZNAR_TPAR,";
                    stmt += "WEBZNAR_PRI,";
                    stmt += "WEBZNAR_NPRI,";
                    stmt += "WEBZNAR_OPRI,";
                    stmt += "WEBZNAR_UPRI,";
                    stmt += "WEBZNAR_DPRI,";
                    stmt += "WEBZNAR_PPRI,";
                    stmt += "WEBZNAR_MPRI,";
                    stmt += "WEBZNAR_VSP,";
                    stmt += "WEBZNAR_VPL,";
                    stmt += "WEBZNAR_OPL,";
                    stmt += "WEBZNAR_NOTP,";
                    stmt += "WEBZNAR_NAP,";
                    stmt += "WEBZNAR_OTP,";
                    stmt += "WEBZNAR_RAC,";
                    stmt += "WEBZNAR_PIS,";
                    stmt += "WEBZNAR_STA,";
                    stmt += "WEBZNAR_USR,";
                    stmt += "WEBZNAR_TIMESTAMP,";
                    stmt += "WEBZNAR_WEB_CUSTOMER_ID,";
                    stmt += "WEBZNAR_WEB_BILLING_FIRST_NAME,";
                    stmt += "WEBZNAR_WEB_BILLING_LAST_NAME,";
                    stmt += "WEBZNAR_WEB_BILLING_COMPANY,";
                    stmt += "WEBZNAR_WEB_BILLING_ADDRESS_1,";
                    stmt += "WEBZNAR_WEB_BILLING_ADDRESS_2,";
                    stmt += "WEBZNAR_WEB_BILLING_CITY,";
                    stmt += "WEBZNAR_WEB_BILLING_STATE,";
                    stmt += "WEBZNAR_WEB_BILLING_POSTCODE,";
                    stmt += "WEBZNAR_WEB_BILLING_COUNTRY,";
                    stmt += "WEBZNAR_WEB_BILLING_EMAIL,";
                    stmt += "WEBZNAR_WEB_BILLING_PHONE,";
                    stmt += "WEBZNAR_WEB_SHIPPING_FIRST_NAME,";
                    stmt += "WEBZNAR_WEB_SHIPPING_LAST_NAME,";
                    stmt += "WEBZNAR_WEB_SHIPPING_COMPANY,";
                    stmt += "WEBZNAR_WEB_SHIPPING_ADDRESS_1,";
                    stmt += "WEBZNAR_WEB_SHIPPING_ADDRESS_2,";
                    stmt += "WEBZNAR_WEB_SHIPPING_CITY,";
                    stmt += "WEBZNAR_WEB_SHIPPING_STATE,";
                    stmt += "WEBZNAR_WEB_SHIPPING_POSTCODE,";
                    stmt += "WEBZNAR_WEB_SHIPPING_COUNTRY,";
                    stmt += "WEBZNAR_WEB_TOTAL,";
                    stmt += "WEBZNAR_WEB_PAYMENT_METHOD,";
                    stmt += "WEBZNAR_WEB_PAYMENT_METHOD_TITLE,";
                    stmt += "WEBZNAR_WEB_SHIPPING_METHOD_TITLE,";
                    stmt += "WEBZNAR_WEB_ORDER_KEY,";
                    stmt += "WEBZNAR_WEB_STATUS,";
                    stmt += "WEBZNAR_WEB_DATE_CREATED,";
                    stmt += "WEBZNAR_WEB_DATE_MODIFIED,";
                    stmt += "WEBZNAR_WEB_DATE_COMPLETED,";
                    stmt += "WEBZNAR_WEB_DATE_PAID,";
                    stmt += "WEBZNAR_WEB_CURRENCY,";
                    stmt += "WEBZNAR_WEB_CREATED_VIA,";
                    stmt += "WEBZNAR_WEB_CART_HASH";
                    stmt += ") ";
                    stmt += "VALUES ";
                    stmt += "(";
                    // The new header is keyed by prijava, the id the shop returned for the fetched
                    // order.
                    stmt += prijava.ToString() + ",";
                    stmt += "'" + datumPrijave.ToString("MM.dd.yyyy") + "',";
                    stmt += "'" + vrijemePrijave + "',";
                    stmt += AddParam(korisnik) + ",";
                    stmt += AddParam(parNaziv.Replace("'", "")) + ",";
                    stmt += AddParam(parTvrtka.Replace("'", "")) + ",";
                    stmt += AddParam(parAdresa.Replace("'", "")) + ",";
                    stmt += AddParam(parDrzava) + ",";
                    stmt += AddParam(parZipCode) + ",";
                    stmt += AddParam(parGrad.Replace("'", "")) + ",";
                    stmt += AddParam(parEmail) + ",";
                    stmt += AddParam(parTelefon) + ",";
                    stmt += AddParam(primaocRobe) + ",";
                    stmt += AddParam(primaocRobaNaziv.Replace("'", "")) + ",";
                    stmt += AddParam(primaocRobaTvrtka.Replace("'", "")) + ",";
                    stmt += AddParam(primaocRobaAddress.Replace("'", "")) + ",";
                    stmt += AddParam(primaocRobaDrzava) + ",";
                    stmt += AddParam(primaocRobaZip) + ",";
                    stmt += AddParam(primaocRobaGrad.Replace("'", "")) + ",";
                    stmt += "" + ukupnaVrijednostSaPdv.ToString().Replace(",", ".") + ",";
                    stmt += AddParam(vrstaPlacanja) + ",";
                    stmt += AddParam(vrstaPlacanjaOpis) + ",";
                    stmt += AddParam(napomenaIzDokumenta.Replace("'", "")) + ",";
                    stmt += AddParam(napomenaKupca.Replace("'", "")) + ",";
                    stmt += AddParam(oznakaTipaNarudzbe) + ",";
                    stmt += AddParam(racunId) + ",";
                    stmt += AddParam(prebaceniNarudzbaId) + ",";
                    stmt += stanje.ToString() + ",";
                    stmt += AddParam(usr) + ",";
                    stmt += AddParam(timestamp) + ",";
                    stmt += parCustomerId.ToString() + ",";
                    stmt += AddParam(parBillIme.Replace("'", "")) + ",";
                    stmt += AddParam(parBillPrezime.Replace("'", "")) + ",";
                    stmt += AddParam(parBillTvrtka.Replace("'", "")) + ",";
                    stmt += AddParam(parBillAdresa1.Replace("'", "")) + ",";
                    stmt += AddParam(parBillAdresa2.Replace("'", "")) + ",";
                    stmt += AddParam(parBillGrad.Replace("'", "")) + ",";
                    stmt += AddParam(parBillZupanija.Replace("'", "")) + ",";
                    stmt += AddParam(parBillZip) + ",";
                    stmt += AddParam(parBillDrzava) + ",";
                    stmt += AddParam(parBillMail) + ",";
                    stmt += AddParam(parBillTelMob) + ",";
                    stmt += AddParam(parShipIme.Replace("'", "")) + ",";
                    stmt += AddParam(parShipPrezime.Replace("'", "")) + ",";
                    stmt += AddParam(parShipTvrtka.Replace("'", "")) + ",";
                    stmt += AddParam(parShipAdresa1.Replace("'", "")) + ",";
                    stmt += AddParam(parShipAdresa2.Replace("'", "")) + ",";
                    stmt += AddParam(parShipGrad.Replace("'", "")) + ",";
                    stmt += AddParam(parShipZupanija.Replace("'", "")) + ",";
                    stmt += AddParam(parShipZip) + ",";
                    stmt += AddParam(parShipDrzava) + ",";
                    stmt += "" + ukupnaVrijednostSaPdv.ToString().Replace(",", ".") + ",";
                    stmt += AddParam(parMetodaPlacanja) + ",";
                    stmt += AddParam(parMetodaNaziv) + ",";
                    stmt += AddParam(parNacinPreuzimanja) + ",";
                    stmt += AddParam(parOrderKey) + ",";
                    stmt += AddParam(parOrderStatus) + ",";
                    stmt += "'" + parOrderDateCreated + "',";
                    stmt += "'" + parOrderDateModified + "',";
                    stmt += "'" + parOrderDateCompleted + "',";
                    stmt += "'" + parOrderDatePaid + "',";
                    stmt += AddParam(parCurrency) + ",";
                    stmt += AddParam(parCreatedVia) + ",";
                    stmt += AddParam(parCartHash);
                    stmt += ")";
                    DBComm.CommandText = stmt;
                    DBComm.ExecuteNonQuery();
                }

                //WEBPNAR

                Exists = false;
                // Clears the header's parameters. The existence SELECT and the DELETE that follow
                // take none.
                DBComm.Parameters.Clear();
                DBComm.CommandText = "SELECT WEBPNAR_RBR FROM WEBPNAR WHERE WEBPNAR_RBR = " + orderid.ToString();
                OleDbDataReader DBReadWebpnar = DBComm.ExecuteReader();
                if (DBReadWebpnar.HasRows)
                {
                    Exists = true;
                }
                DBReadWebpnar.Close();

                // Lines already stored for this order are deleted before the new ones are
                // inserted, so running the import again replaces the lines instead of adding a
                // second set. The delete is part of the transaction and is undone if a later
                // insert fails.
                if (Exists)
                {
                    if (DBDAT_PROVIDER == "MSSQL")
                    {
                        stmt = "";
                        // SQL Server accepts DELETE without FROM, while the Jet branch uses the
                        // DELETE * FROM form of Access SQL. Both remove every WEBPNAR row with
                        // this number.
                        stmt += "DELETE WEBPNAR WHERE WEBPNAR_RBR = " + orderid.ToString();
                        DBComm.CommandText = stmt;
                        DBComm.ExecuteNonQuery();
                    }
                    else
                    {
                        stmt = "";
                        stmt += "DELETE * FROM WEBPNAR WHERE WEBPNAR_RBR = " + orderid.ToString();
                        DBComm.CommandText = stmt;
                        DBComm.ExecuteNonQuery();
                    }
                }

                // Each product item becomes one WEBPNAR row. Shop values fill the row first. The
                // DART, DPOR and DCIJ lookups then replace the article data, the tax rate and,
                // where DCIJ has a different price, the list-price fields. Finally the net values
                // are recomputed from the gross value with the local rate.
                if (order.line_items.Count > 0)
                {
                    foreach (WooCommerceNET.WooCommerce.v2.OrderLineItem lineItem in order.line_items)
                    {
                        Rbr = Rbr + 1;
                        RpaVp = "";
                        // The SKU, cut to 25 characters, is the article code used for the DART and
                        // DCIJ lookups and stored in WEBPNAR_ART. An item without a SKU is looked
                        // up with empty text.
                        RpaSif = lineItem.sku + new string(' ', 25);
                        RpaSif = RpaSif.Substring(0, 25).TrimEnd();

                        RpaNaziv = lineItem.name + new string(' ', 80);
                        RpaNaziv = RpaNaziv.Substring(0, 80).TrimEnd();

                        RpaJmAms = "";

                        RpaKat = "";
                        RpaPakAms = 0;

                        RpaPor = "";
                        RpaPorStp = 0;

                        RpaKolAms = 0;
                        RpaKol = Convert.ToDecimal(lineItem.quantity);
                        RpaNc = 0;
                        RpaNv = 0;
                        RpaPcsp = 0;
                        RpaPvsp = 0;
                        RpaSmpr = 0;
                        RpaImpr = 0;
                        // From the shop, RpaCbp is the unit price, RpaVbp the line total, and
                        // RpaVsp the line total plus its tax. For two items with total 100.00 and
                        // tax 25.00, RpaVsp is 125.00.
                        RpaCbp = Convert.ToDecimal(lineItem.price);
                        RpaVbp = Convert.ToDecimal(lineItem.total);
                        RpaCpn = 0;
                        RpaVpn = 0;
                        RpaIp = 0;
                        RpaCsp = 0;
                        RpaVsp = Convert.ToDecimal(lineItem.total) + Convert.ToDecimal(lineItem.total_tax);
                        RpaPfc = 0;

                        RpaMpvsp = 0;
                        RpaMpip = 0;
                        RpaMpvbp = 0;

                        // The shop's gross unit price. With quantity 2 and RpaVsp 125.00 it is
                        // 62.50. A quantity of 0 or less leaves it 0 and avoids dividing by zero.
                        if (RpaKol > 0)
                        {
                            RpaCsp = RpaVsp / RpaKol;
                        }
                        // RpaPcsp and RpaPvsp start equal to the shop's gross unit and line
                        // values. RpaImpr and RpaSmpr therefore stay 0 unless the DCIJ lookup
                        // finds a different price.
                        RpaPcsp = RpaCsp;
                        RpaPvsp = RpaVsp;
                        RpaSmpr = 0;
                        RpaImpr = 0;
                        // The tax amount is gross minus the shop's net, so 125.00 - 100.00 =
                        // 25.00. It is recomputed once the local net value replaces RpaVbp.
                        RpaIp = RpaVsp - RpaVbp;

                        // The shop's item id, product id and tax class (cut to 20 characters) are
                        // stored with the row so it can be traced back to the order item.
                        RpaWebId = Convert.ToInt32(lineItem.id);
                        RpaWebProductId = Convert.ToInt32(lineItem.product_id);
                        RpaWebTaxClass = lineItem.tax_class + new string(' ', 20);
                        RpaWebTaxClass = RpaWebTaxClass.Substring(0, 20).TrimEnd();
                        RpaWebTaxesId = 0;
                        // Only the last tax entry's id is kept; with no taxes it stays 0.
                        if (lineItem.taxes.Count > 0)
                        {
                            foreach (WooCommerceNET.WooCommerce.v2.TaxItem taxItem in lineItem.taxes)
                            {
                                RpaWebTaxesId = Convert.ToInt32(taxItem.id);
                            }
                        }


                        try
                        {
                            DBComm.Parameters.Clear();
                            // Reads the article type, unit, category, pack size and tax code for
                            // the SKU. With several rows, the last one wins. With no row, these
                            // fields keep the empty and zero values set above; an error partway
                            // keeps whatever was read before it.
                            DBComm.CommandText = "SELECT DART_SIF,DART_TIP,DART_JM,DART_KAT,DART_PAK,DART_POR FROM DART WHERE DART_SIF = " + AddParam(RpaSif);
                            using (OleDbDataReader DBReadA = DBComm.ExecuteReader())
                            {
                                if (DBReadA.HasRows)
                                {
                                    while (DBReadA.Read())
                                    {
                                        RpaVp = DBReadA["DART_TIP"].ToString() ?? "";
                                        RpaJmAms = DBReadA["DART_JM"].ToString() ?? "";
                                        RpaKat = DBReadA["DART_KAT"].ToString() ?? "";
                                        // A DBNull pack size counts as no pack size, 0, so the tax
                                        // code after it is still read.
                                        RpaPakAms = DBReadA["DART_PAK"] is DBNull ? 0 : Convert.ToDecimal(DBReadA["DART_PAK"]);
                                        RpaPor = DBReadA["DART_POR"].ToString() ?? "";
                                    }
                                }
                                DBReadA.Close();
                            }
                        }
                        catch
                        {
                        }

                        try
                        {
                            DBComm.Parameters.Clear();
                            // Turns the tax code into a rate from DPOR_SP1. An empty or unknown
                            // code, or a null rate (which makes Convert.ToDecimal throw into the
                            // empty catch), leaves RpaPorStp at 0 unless DCIJ supplies one.
                            DBComm.CommandText = "SELECT DPOR_SIF,DPOR_SP1 FROM DPOR WHERE DPOR_SIF = " + AddParam(RpaPor);
                            using (OleDbDataReader DBReadA = DBComm.ExecuteReader())
                            {
                                if (DBReadA.HasRows)
                                {
                                    while (DBReadA.Read())
                                    {
                                        RpaPorStp = Convert.ToDecimal(DBReadA["DPOR_SP1"]);
                                    }
                                }
                                DBReadA.Close();
                            }
                        }
                        catch
                        {
                        }

                        try
                        {
                            DBComm.Parameters.Clear();
                            // Looks up the price row for this SKU under pvar_product_jed. When a
                            // row is found, its tax code and rate take precedence over those from
                            // DART and DPOR.
                            DBComm.CommandText = "SELECT DCIJ_JED,DCIJ_ART,DCIJ_POR,DCIJ_STP,DCIJ_CBP,DCIJ_CSP,DCIJ_WEBMSR FROM DCIJ WHERE DCIJ_JED = " + AddParam(pvar_product_jed) + " AND DCIJ_ART = " + AddParam(RpaSif);
                            using (OleDbDataReader DBReadA = DBComm.ExecuteReader())
                            {
                                if (DBReadA.HasRows)
                                {
                                    while (DBReadA.Read())
                                    {
                                        RpaPor = DBReadA["DCIJ_POR"].ToString() ?? "";
                                        RpaPorStp = Convert.ToDecimal(DBReadA["DCIJ_STP"]);
                                        // When the DCIJ unit price differs from the shop's gross
                                        // unit price, the list price and list value come from DCIJ
                                        // and the gap is recorded. For DCIJ_CSP 70.00, quantity 2
                                        // and RpaVsp 125.00: RpaPvsp is 140.00, RpaImpr 15.00, and
                                        // RpaSmpr 15.00 * 100 / 140.00, about 10.71. A shop price
                                        // above the list price gives negative values, and a zero
                                        // list value leaves RpaSmpr 0.
                                        if (Convert.ToDecimal(DBReadA["DCIJ_CSP"]) != RpaCsp)
                                        {
                                            RpaPcsp = Convert.ToDecimal(DBReadA["DCIJ_CSP"]);
                                            RpaPvsp = RpaPcsp * RpaKol;
                                            RpaImpr = RpaPvsp - RpaVsp;
                                            RpaSmpr = 0;
                                            if (RpaPvsp != 0)
                                            {
                                                RpaSmpr = RpaImpr * 100 / RpaPvsp;
                                            }
                                        }
                                    }
                                }
                                DBReadA.Close();
                            }
                        }
                        catch
                        {
                        }

                        // Recomputes the net value from the gross with the local rate; the
                        // expression equals RpaVsp * 100 / (100 + RpaPorStp). With rate 25, 2500 /
                        // 125 = 20, so 125.00 * 0.80 = 100.00 and RpaIp is 25.00. A rate of 0
                        // keeps net equal to gross. No rounding is applied, so a rate such as 13
                        // leaves a long fraction that is written as is.
                        RpaVbp = RpaVsp * (1 - (((RpaPorStp * 100) / (RpaPorStp + 100)) / 100));
                        RpaIp = RpaVsp - RpaVbp;

                        // The quantity in packs is the quantity divided by the DART pack size, so
                        // 12 pieces in packs of 6 give 2. Without a pack size it stays 0.
                        if (RpaPakAms != 0)
                        {
                            RpaKolAms = RpaKol / RpaPakAms;
                        }
                        // The unit net price follows from the new net value, 100.00 / 2 = 50.00.
                        // RpaCsp keeps the shop's gross unit price.
                        if (RpaKol > 0)
                        {
                            RpaCbp = RpaVbp / RpaKol;
                        }

                        // RpaNv and RpaNc are copies of the recomputed net value and unit net
                        // price.
                        RpaNv = RpaVbp;
                        RpaNc = RpaCbp;



                        // Lookup parameters are cleared before the insert. Values pair with the
                        // column list by position, so RpaPakAms lands in WEBPNAR_PART, RpaKolAms
                        // in WEBPNAR_PAK, and RpaPfc in WEBPNAR_MSR. Any new column must go in at
                        // the same place in both lists.
                        DBComm.Parameters.Clear();
                        stmt = "";
                        stmt += "INSERT INTO WEBPNAR ";
                        stmt += "(";
                        stmt += "WEBPNAR_RBR,";
                        stmt += "WEBPNAR_DAT,";
                        stmt += "WEBPNAR_TIME,";
                        stmt += "WEBPNAR_PAR,";
                        stmt += "WEBPNAR_POZ,";
                        stmt += "WEBPNAR_VP,";
                        stmt += "WEBPNAR_ART,";
                        stmt += "WEBPNAR_NART,";
                        stmt += "WEBPNAR_JART,";
                        stmt += "WEBPNAR_KART,";
                        stmt += "WEBPNAR_PART,";
                        stmt += "WEBPNAR_POR,";
                        stmt += "WEBPNAR_STP,";
                        stmt += "WEBPNAR_PAK,";
                        stmt += "WEBPNAR_KOL,";
                        stmt += "WEBPNAR_NC,";
                        stmt += "WEBPNAR_NV,";
                        stmt += "WEBPNAR_PCSP,";
                        stmt += "WEBPNAR_PVSP,";
                        stmt += "WEBPNAR_SMPR,";
                        stmt += "WEBPNAR_IMPR,";
                        stmt += "WEBPNAR_CBP,";
                        stmt += "WEBPNAR_VBP,";
                        stmt += "WEBPNAR_CPN,";
                        stmt += "WEBPNAR_VPN,";
                        stmt += "WEBPNAR_IP,";
                        stmt += "WEBPNAR_CSP,";
                        stmt += "WEBPNAR_VSP,";
                        stmt += "WEBPNAR_MSR,";
                        stmt += "WEBPNAR_MPVSP,";
                        stmt += "WEBPNAR_MPIP,";
                        stmt += "WEBPNAR_MPVBP,";
                        stmt += "WEBPNAR_WEB_ID,";
                        stmt += "WEBPNAR_WEB_PRODUCT_ID,";
                        stmt += "WEBPNAR_WEB_TAX_CLASS,";
                        stmt += "WEBPNAR_WEB_TAXES_ID";
                        stmt += ") ";
                        stmt += "VALUES ";
                        stmt += "(";
                        stmt += "" + prijava.ToString() + ",";
                        stmt += "'" + datumPrijave.ToString("MM.dd.yyyy") + "',";
                        stmt += "'" + vrijemePrijave + "',";
                        // The partner code from PART is copied onto every line, together with the
                        // header's number, date and time.
                        stmt += AddParam(korisnik) + ",";
                        // Rbr, the line position, goes into WEBPNAR_POZ.
                        stmt += "" + Rbr.ToString() + ",";
                        stmt += AddParam(RpaVp) + ",";
                        stmt += AddParam(RpaSif) + ",";
                        stmt += AddParam(RpaNaziv) + ",";
                        stmt += AddParam(RpaJmAms) + ",";
                        stmt += AddParam(RpaKat) + ",";
                        stmt += "" + RpaPakAms.ToString().Replace(",", ".") + ",";
                        stmt += AddParam(RpaPor) + ",";
                        stmt += "" + RpaPorStp.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaKolAms.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaKol.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaNc.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaNv.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaPcsp.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaPvsp.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaSmpr.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaImpr.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaCbp.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaVbp.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaCpn.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaVpn.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaIp.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaCsp.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaVsp.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaPfc.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaMpvsp.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaMpip.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaMpvbp.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaWebId.ToString() + ",";
                        stmt += "" + RpaWebProductId.ToString() + ",";
                        stmt += AddParam(RpaWebTaxClass) + ",";
                        stmt += "" + RpaWebTaxesId.ToString();
                        stmt += ")";
                        DBComm.CommandText = stmt;
                        DBComm.ExecuteNonQuery();

                    }

                }



                // Dostava
                RpaVp = "";
                // Working fields are set back to empty or zero after the last product line.
                RpaSif = "";

                RpaNaziv = "";

                RpaJmAms = "";

                RpaKat = "";
                RpaPakAms = 0;

                RpaPor = "";
                RpaPorStp = 0;

                RpaKol = 0;
                RpaKolAms = 0;
                RpaNc = 0;
                RpaNv = 0;
                RpaPcsp = 0;
                RpaPvsp = 0;
                RpaSmpr = 0;
                RpaImpr = 0;
                RpaCbp = 0;
                RpaVbp = 0;
                RpaCpn = 0;
                RpaVpn = 0;
                RpaIp = 0;
                RpaCsp = 0;
                RpaVsp = 0;
                RpaPfc = 0;

                RpaMpvsp = 0;
                RpaMpip = 0;
                RpaMpvbp = 0;

                RpaWebId = 0;
                RpaWebProductId = 0;
                RpaWebTaxClass = "";
                RpaWebTaxesId = 0;

                // Each shipping line becomes a WEBPNAR row of type D with quantity 1 and the
                // shop's gross, net and tax values. It takes its article code, unit, category and
                // tax code from the first DART article of type D, and its rate from DPOR or DCIJ.
                if (order.shipping_lines.Count > 0)
                {
                    foreach (WooCommerceNET.WooCommerce.v2.OrderShippingLine shippingLine in order.shipping_lines)
                    {
                        Rbr = Rbr + 1;
                        RpaVp = "D";
                        RpaSif = "";
                        // The shop's method title is the line name unless a type D article is
                        // found, in which case its DART_NAZ replaces it.
                        RpaNaziv = shippingLine.method_title + new string(' ', 80);
                        RpaNaziv = RpaNaziv.Substring(0, 80).TrimEnd();

                        RpaJmAms = "";

                        RpaKat = "";
                        RpaPakAms = 0;

                        RpaPor = "";
                        RpaPorStp = 0;

                        RpaKol = 1;
                        RpaKolAms = 0;
                        RpaNc = 0;
                        RpaNv = 0;
                        // Gross is the shipping total plus its tax, so 5.00 and 1.25 give 6.25.
                        // Unit and line values are equal because the quantity is 1.
                        RpaPcsp = Convert.ToDecimal(shippingLine.total) + Convert.ToDecimal(shippingLine.total_tax);
                        RpaPvsp = Convert.ToDecimal(shippingLine.total) + Convert.ToDecimal(shippingLine.total_tax);
                        RpaSmpr = 0;
                        RpaImpr = 0;
                        RpaCbp = Convert.ToDecimal(shippingLine.total);
                        RpaVbp = Convert.ToDecimal(shippingLine.total);
                        RpaCpn = 0;
                        RpaVpn = 0;
                        RpaIp = Convert.ToDecimal(shippingLine.total_tax);
                        RpaCsp = Convert.ToDecimal(shippingLine.total) + Convert.ToDecimal(shippingLine.total_tax);
                        RpaVsp = Convert.ToDecimal(shippingLine.total) + Convert.ToDecimal(shippingLine.total_tax);
                        RpaPfc = 0;

                        RpaMpvsp = 0;
                        RpaMpip = 0;
                        RpaMpvbp = 0;

                        RpaWebId = Convert.ToInt32(shippingLine.id);
                        RpaWebProductId = 0;
                        RpaWebTaxClass = "";
                        RpaWebTaxesId = 0;
                        if (shippingLine.taxes.Count > 0)
                        {
                            foreach (WooCommerceNET.WooCommerce.v2.TaxItem taxItem in shippingLine.taxes)
                            {
                                RpaWebTaxesId = Convert.ToInt32(taxItem.id);
                            }
                        }



                        try
                        {
                            DBComm.Parameters.Clear();
                            // Takes only the first row returned for type D and stops with break.
                            // The query has no ORDER BY, so with several such articles the
                            // database decides which comes first. With none, RpaSif stays empty
                            // and the DCIJ lookup runs with an empty article code.
                            DBComm.CommandText = "SELECT DART_SIF,DART_NAZ,DART_JM,DART_KAT,DART_POR FROM DART WHERE DART_TIP = 'D'";
                            using (OleDbDataReader DBReadA = DBComm.ExecuteReader())
                            {
                                if (DBReadA.HasRows)
                                {
                                    while (DBReadA.Read())
                                    {
                                        // Columns are read by index in the SELECT's order: 0 to 4
                                        // for code, name, unit, category and tax code. Reordering
                                        // the SELECT list shifts these.
                                        RpaSif = DBReadA[0].ToString() ?? "";
                                        RpaNaziv = DBReadA[1].ToString() ?? "";
                                        RpaJmAms = DBReadA[2].ToString() ?? "";
                                        RpaKat = DBReadA[3].ToString() ?? "";
                                        RpaPor = DBReadA[4].ToString() ?? "";
                                        break;
                                    }
                                }
                                DBReadA.Close();
                            }
                        }
                        catch
                        {
                        }

                        try
                        {
                            DBComm.Parameters.Clear();
                            DBComm.CommandText = "SELECT DPOR_SIF,DPOR_SP1 FROM DPOR WHERE DPOR_SIF = " + AddParam(RpaPor);
                            using (OleDbDataReader DBReadA = DBComm.ExecuteReader())
                            {
                                if (DBReadA.HasRows)
                                {
                                    while (DBReadA.Read())
                                    {
                                        RpaPorStp = Convert.ToDecimal(DBReadA[1]);
                                    }
                                }
                                DBReadA.Close();
                            }
                        }
                        catch
                        {
                        }

                        try
                        {
                            DBComm.Parameters.Clear();
                            // Only the tax code and rate are taken from DCIJ here. Shipping rows
                            // get no list-price comparison, so RpaImpr and RpaSmpr stay 0.
                            DBComm.CommandText = "SELECT DCIJ_JED,DCIJ_ART,DCIJ_POR,DCIJ_STP FROM DCIJ WHERE DCIJ_JED = " + AddParam(pvar_product_jed) + " AND DCIJ_ART = " + AddParam(RpaSif);
                            using (OleDbDataReader DBReadA = DBComm.ExecuteReader())
                            {
                                if (DBReadA.HasRows)
                                {
                                    while (DBReadA.Read())
                                    {
                                        RpaPor = DBReadA[2].ToString() ?? "";
                                        RpaPorStp = Convert.ToDecimal(DBReadA[3]);
                                    }
                                }
                                DBReadA.Close();
                            }
                        }
                        catch
                        {
                        }

                        // Same net-from-gross step as for items: with 6.25 gross and rate 25, the
                        // net is 5.00 and the tax 1.25, replacing the shop's split. With quantity
                        // 1, the unit net price equals the net value.
                        RpaVbp = RpaVsp * (1 - (((RpaPorStp * 100) / (RpaPorStp + 100)) / 100));
                        RpaIp = RpaVsp - RpaVbp;

                        if (RpaKol > 0)
                        {
                            RpaCbp = RpaVbp / RpaKol;
                        }

                        RpaNv = RpaVbp;
                        RpaNc = RpaCbp;

                        // The quantity is changed only after the unit price is computed: 1 when
                        // the net value is positive, 0 otherwise. Free shipping at 0.00 is stored
                        // with quantity 0, although its unit price was still divided by 1.
                        if (RpaVbp > 0)
                        {
                            RpaKol = 1;
                        }
                        else
                        {
                            RpaKol = 0;
                        }

                        // The insert uses the same column list and value order as the item lines.
                        DBComm.Parameters.Clear();
                        stmt = "";
                        stmt += "INSERT INTO WEBPNAR ";
                        stmt += "(";
                        stmt += "WEBPNAR_RBR,";
                        stmt += "WEBPNAR_DAT,";
                        stmt += "WEBPNAR_TIME,";
                        stmt += "WEBPNAR_PAR,";
                        stmt += "WEBPNAR_POZ,";
                        stmt += "WEBPNAR_VP,";
                        stmt += "WEBPNAR_ART,";
                        stmt += "WEBPNAR_NART,";
                        stmt += "WEBPNAR_JART,";
                        stmt += "WEBPNAR_KART,";
                        stmt += "WEBPNAR_PART,";
                        stmt += "WEBPNAR_POR,";
                        stmt += "WEBPNAR_STP,";
                        stmt += "WEBPNAR_PAK,";
                        stmt += "WEBPNAR_KOL,";
                        stmt += "WEBPNAR_NC,";
                        stmt += "WEBPNAR_NV,";
                        stmt += "WEBPNAR_PCSP,";
                        stmt += "WEBPNAR_PVSP,";
                        stmt += "WEBPNAR_SMPR,";
                        stmt += "WEBPNAR_IMPR,";
                        stmt += "WEBPNAR_CBP,";
                        stmt += "WEBPNAR_VBP,";
                        stmt += "WEBPNAR_CPN,";
                        stmt += "WEBPNAR_VPN,";
                        stmt += "WEBPNAR_IP,";
                        stmt += "WEBPNAR_CSP,";
                        stmt += "WEBPNAR_VSP,";
                        stmt += "WEBPNAR_MSR,";
                        stmt += "WEBPNAR_MPVSP,";
                        stmt += "WEBPNAR_MPIP,";
                        stmt += "WEBPNAR_MPVBP,";
                        stmt += "WEBPNAR_WEB_ID,";
                        stmt += "WEBPNAR_WEB_PRODUCT_ID,";
                        stmt += "WEBPNAR_WEB_TAX_CLASS,";
                        stmt += "WEBPNAR_WEB_TAXES_ID";
                        stmt += ") ";
                        stmt += "VALUES ";
                        stmt += "(";
                        stmt += "" + prijava.ToString() + ",";
                        stmt += "'" + datumPrijave.ToString("MM.dd.yyyy") + "',";
                        stmt += "'" + vrijemePrijave + "',";
                        stmt += AddParam(korisnik) + ",";
                        stmt += "" + Rbr.ToString() + ",";
                        stmt += AddParam(RpaVp) + ",";
                        stmt += AddParam(RpaSif) + ",";
                        stmt += AddParam(RpaNaziv) + ",";
                        stmt += AddParam(RpaJmAms) + ",";
                        stmt += AddParam(RpaKat) + ",";
                        stmt += "" + RpaPakAms.ToString().Replace(",", ".") + ",";
                        stmt += AddParam(RpaPor) + ",";
                        stmt += "" + RpaPorStp.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaKolAms.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaKol.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaNc.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaNv.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaPcsp.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaPvsp.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaSmpr.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaImpr.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaCbp.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaVbp.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaCpn.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaVpn.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaIp.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaCsp.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaVsp.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaPfc.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaMpvsp.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaMpip.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaMpvbp.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaWebId.ToString() + ",";
                        stmt += "" + RpaWebProductId.ToString() + ",";
                        stmt += AddParam(RpaWebTaxClass) + ",";
                        stmt += "" + RpaWebTaxesId.ToString();
                        stmt += ")";
                        DBComm.CommandText = stmt;
                        DBComm.ExecuteNonQuery();

                    }
                }


                // Popusti 
                RpaVp = "";
                // Working fields are reset again before the fee lines.
                RpaSif = "";

                RpaNaziv = "";
                RpaJmAms = "";

                RpaKat = "";
                RpaPakAms = 0;

                RpaPor = "";
                RpaPorStp = 0;

                RpaKol = 0;
                RpaKolAms = 0;
                RpaNc = 0;
                RpaNv = 0;
                RpaPcsp = 0;
                RpaPvsp = 0;
                RpaSmpr = 0;
                RpaImpr = 0;
                RpaCbp = 0;
                RpaVbp = 0;
                RpaCpn = 0;
                RpaVpn = 0;
                RpaIp = 0;
                RpaCsp = 0;
                RpaVsp = 0;
                RpaPfc = 0;

                RpaMpvsp = 0;
                RpaMpip = 0;
                RpaMpvbp = 0;

                RpaWebId = 0;
                RpaWebProductId = 0;
                RpaWebTaxClass = "";
                RpaWebTaxesId = 0;

                // Fee lines follow the shipping pattern with type C. The name comes from the fee
                // and is replaced by the first DART article of type C when one exists; the rate
                // comes from DPOR or DCIJ for that article.
                if (order.fee_lines.Count > 0)
                {
                    foreach (WooCommerceNET.WooCommerce.v2.OrderFeeLine feeLine in order.fee_lines)
                    {
                        Rbr = Rbr + 1;
                        RpaVp = "C";
                        RpaSif = "";
                        RpaNaziv = feeLine.name + new string(' ', 80);
                        RpaNaziv = RpaNaziv.Substring(0, 80).TrimEnd();

                        RpaJmAms = "";

                        RpaKat = "";
                        RpaPakAms = 0;

                        RpaPor = "";
                        RpaPorStp = 0;

                        RpaKol = 1;
                        RpaKolAms = 0;
                        RpaNc = 0;
                        RpaNv = 0;
                        // A fee can be negative: total -10.00 with tax -2.50 gives gross -12.50.
                        RpaPcsp = Convert.ToDecimal(feeLine.total) + Convert.ToDecimal(feeLine.total_tax);
                        RpaPvsp = Convert.ToDecimal(feeLine.total) + Convert.ToDecimal(feeLine.total_tax);
                        RpaSmpr = 0;
                        RpaImpr = 0;
                        RpaCbp = Convert.ToDecimal(feeLine.total);
                        RpaVbp = Convert.ToDecimal(feeLine.total);
                        RpaCpn = 0;
                        RpaVpn = 0;
                        RpaIp = Convert.ToDecimal(feeLine.total_tax);
                        RpaCsp = Convert.ToDecimal(feeLine.total) + Convert.ToDecimal(feeLine.total_tax);
                        RpaVsp = Convert.ToDecimal(feeLine.total) + Convert.ToDecimal(feeLine.total_tax);
                        RpaPfc = 0;

                        RpaMpvsp = 0;
                        RpaMpip = 0;
                        RpaMpvbp = 0;

                        RpaWebId = Convert.ToInt32(feeLine.id);
                        RpaWebProductId = 0;
                        RpaWebTaxClass = "";
                        RpaWebTaxesId = 0;
                        if (feeLine.taxes.Count > 0)
                        {
                            foreach (WooCommerceNET.WooCommerce.v2.TaxItem taxItem in feeLine.taxes)
                            {
                                RpaWebTaxesId = Convert.ToInt32(taxItem.id);
                            }
                        }


                        try
                        {
                            DBComm.Parameters.Clear();
                            // Takes the first row only, as for shipping, and reads columns by
                            // index in the SELECT's order.
                            DBComm.CommandText = "SELECT DART_SIF,DART_NAZ,DART_JM,DART_KAT,DART_POR FROM DART WHERE DART_TIP = 'C'";
                            using (OleDbDataReader DBReadA = DBComm.ExecuteReader())
                            {
                                if (DBReadA.HasRows)
                                {
                                    while (DBReadA.Read())
                                    {
                                        RpaSif = DBReadA[0].ToString() ?? "";
                                        RpaNaziv = DBReadA[1].ToString() ?? "";
                                        RpaJmAms = DBReadA[2].ToString() ?? "";
                                        RpaKat = DBReadA[3].ToString() ?? "";
                                        RpaPor = DBReadA[4].ToString() ?? "";
                                        break;
                                    }
                                }
                                DBReadA.Close();
                            }
                        }
                        catch
                        {
                        }


                        try
                        {
                            DBComm.Parameters.Clear();
                            DBComm.CommandText = "SELECT DPOR_SIF,DPOR_SP1 FROM DPOR WHERE DPOR_SIF = " + AddParam(RpaPor);
                            using (OleDbDataReader DBReadA = DBComm.ExecuteReader())
                            {
                                if (DBReadA.HasRows)
                                {
                                    while (DBReadA.Read())
                                    {
                                        RpaPorStp = Convert.ToDecimal(DBReadA[1]);
                                    }
                                }
                                DBReadA.Close();
                            }
                        }
                        catch
                        {
                        }

                        try
                        {
                            DBComm.Parameters.Clear();
                            DBComm.CommandText = "SELECT DCIJ_JED,DCIJ_ART,DCIJ_POR,DCIJ_STP FROM DCIJ WHERE DCIJ_JED = " + AddParam(pvar_product_jed) + " AND DCIJ_ART = " + AddParam(RpaSif);
                            using (OleDbDataReader DBReadA = DBComm.ExecuteReader())
                            {
                                if (DBReadA.HasRows)
                                {
                                    while (DBReadA.Read())
                                    {
                                        RpaPor = DBReadA[2].ToString() ?? "";
                                        RpaPorStp = Convert.ToDecimal(DBReadA[3]);
                                    }
                                }
                                DBReadA.Close();
                            }
                        }
                        catch
                        {
                        }

                        // With gross -12.50 and rate 25, the net is -10.00 and the tax -2.50.
                        RpaVbp = RpaVsp * (1 - (((RpaPorStp * 100) / (RpaPorStp + 100)) / 100));
                        RpaIp = RpaVsp - RpaVbp;

                        if (RpaKol > 0)
                        {
                            RpaCbp = RpaVbp / RpaKol;
                        }

                        RpaNv = RpaVbp;
                        RpaNc = RpaCbp;

                        // Any fee whose net value is not above zero, a negative one included, is
                        // stored with quantity 0. The -10.00 example keeps RpaNv and RpaNc at
                        // -10.00 with quantity 0.
                        if (RpaVbp > 0)
                        {
                            RpaKol = 1;
                        }
                        else
                        {
                            RpaKol = 0;
                        }


                        // Same column list and value order as the item and shipping inserts. The
                        // line position continues from the shipping lines.
                        DBComm.Parameters.Clear();
                        stmt = "";
                        stmt += "INSERT INTO WEBPNAR ";
                        stmt += "(";
                        stmt += "WEBPNAR_RBR,";
                        stmt += "WEBPNAR_DAT,";
                        stmt += "WEBPNAR_TIME,";
                        stmt += "WEBPNAR_PAR,";
                        stmt += "WEBPNAR_POZ,";
                        stmt += "WEBPNAR_VP,";
                        stmt += "WEBPNAR_ART,";
                        stmt += "WEBPNAR_NART,";
                        stmt += "WEBPNAR_JART,";
                        stmt += "WEBPNAR_KART,";
                        stmt += "WEBPNAR_PART,";
                        stmt += "WEBPNAR_POR,";
                        stmt += "WEBPNAR_STP,";
                        stmt += "WEBPNAR_PAK,";
                        stmt += "WEBPNAR_KOL,";
                        stmt += "WEBPNAR_NC,";
                        stmt += "WEBPNAR_NV,";
                        stmt += "WEBPNAR_PCSP,";
                        stmt += "WEBPNAR_PVSP,";
                        stmt += "WEBPNAR_SMPR,";
                        stmt += "WEBPNAR_IMPR,";
                        stmt += "WEBPNAR_CBP,";
                        stmt += "WEBPNAR_VBP,";
                        stmt += "WEBPNAR_CPN,";
                        stmt += "WEBPNAR_VPN,";
                        stmt += "WEBPNAR_IP,";
                        stmt += "WEBPNAR_CSP,";
                        stmt += "WEBPNAR_VSP,";
                        stmt += "WEBPNAR_MSR,";
                        stmt += "WEBPNAR_MPVSP,";
                        stmt += "WEBPNAR_MPIP,";
                        stmt += "WEBPNAR_MPVBP,";
                        stmt += "WEBPNAR_WEB_ID,";
                        stmt += "WEBPNAR_WEB_PRODUCT_ID,";
                        stmt += "WEBPNAR_WEB_TAX_CLASS,";
                        stmt += "WEBPNAR_WEB_TAXES_ID";
                        stmt += ") ";
                        stmt += "VALUES ";
                        stmt += "(";
                        stmt += "" + prijava.ToString() + ",";
                        stmt += "'" + datumPrijave.ToString("MM.dd.yyyy") + "',";
                        stmt += "'" + vrijemePrijave + "',";
                        stmt += AddParam(korisnik) + ",";
                        stmt += "" + Rbr.ToString() + ",";
                        stmt += AddParam(RpaVp) + ",";
                        stmt += AddParam(RpaSif) + ",";
                        stmt += AddParam(RpaNaziv) + ",";
                        stmt += AddParam(RpaJmAms) + ",";
                        stmt += AddParam(RpaKat) + ",";
                        stmt += "" + RpaPakAms.ToString().Replace(",", ".") + ",";
                        stmt += AddParam(RpaPor) + ",";
                        stmt += "" + RpaPorStp.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaKolAms.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaKol.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaNc.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaNv.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaPcsp.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaPvsp.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaSmpr.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaImpr.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaCbp.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaVbp.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaCpn.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaVpn.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaIp.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaCsp.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaVsp.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaPfc.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaMpvsp.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaMpip.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaMpvbp.ToString().Replace(",", ".") + ",";
                        stmt += "" + RpaWebId.ToString() + ",";
                        stmt += "" + RpaWebProductId.ToString() + ",";
                        stmt += AddParam(RpaWebTaxClass) + ",";
                        stmt += "" + RpaWebTaxesId.ToString();
                        stmt += ")";
                        DBComm.CommandText = stmt;
                        DBComm.ExecuteNonQuery();

                    }
                }


                // 1 is set only after the header and all item, shipping and fee lines are written
                // and committed.
                DBComm.Transaction.Commit();
                function_return_value = 1;
            }
            catch
            {
                // Any exception from the fetch, the header write or a line insert ends here, and
                // the rows written before it are rolled back. The lookups have their own empty
                // catches and never reach this point.
                DBComm.Transaction.Rollback();
                function_return_value = -1;
            }
            // Reached after either the commit or the rollback, so the connection is closed on both
            // outcomes of the try block.
            DBConn.Close();



            // Returns 1 after commit or -1 after rollback. The value 0 comes only from the early
            // duplicate return.
            return function_return_value;
        }




    }
}
