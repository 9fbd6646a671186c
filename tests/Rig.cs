/*
 * Gives each test its own setup and tears it down. It starts the shop server, builds the SQLite
 * database from schema.sql and configures the COM object. It also offers helpers for raw shop REST
 * calls and for parameterized SQL on any test file. The server must start before Urls holds its
 * bound port, which becomes the COM object's base URL. Dispose stops the server and clears SQLite
 * pools so no pooled handle keeps files open, and only then deletes the temp folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Hosting;
using WooCommerceServer;

namespace CalroTec.COM.Tests
{
    /// <summary>
    /// One test's world: the shop stand-in on a free 127.0.0.1 port, a database file made from
    /// schema.sql, and the class with its properties set as the desktop program sets them.
    /// </summary>
    public sealed class Rig : IDisposable
    {
        /// <summary>
        /// Shared by all rigs; every request uses a full absolute URI, so one client serves any
        /// port.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient();
        private readonly WebApplication shop;

        /// <summary>
        /// A fresh temp folder per rig holds every database file, so tests share no state.
        /// </summary>
        public string Dir { get; } = Directory.CreateTempSubdirectory("calrotec").FullName;
        public string Db => Path.Combine(Dir, "SHOP.MDB");
        public CentralniInformacijskiSustavCOM Com { get; }

        public Rig()
        {
            // Port 0 lets the OS choose a free port; the keys given here must match the ones set
            // on the COM object and used in Shop.
            shop = ShopServer.Build(new[] { "--urls", "http://127.0.0.1:0", "--key", "ck_test", "--secret", "cs_test", "--Logging:LogLevel:Default", "Warning" });
            shop.Start();
            MakeDb(Db);
            Com = new CentralniInformacijskiSustavCOM
            {
                WooCommerce_RestApi_Url = shop.Urls.First(),
                WooCommerce_RestApi_PublicKey = "ck_test",
                WooCommerce_RestApi_SecretKey = "cs_test",
                DBDAT_DATASOURCE = Db,
            };
        }

        public void MakeDb(string file)
        {
            // SQLite creates the file on open if it does not exist yet.
            using var connection = new SqliteConnection("Data Source=" + file);
            connection.Open();
            // The whole script runs as one command, and schema.sql is read from the working
            // directory.
            using var command = new SqliteCommand(File.ReadAllText("schema.sql"), connection);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// A request to the shop's REST API; answers, errors included, come back as JSON.
        /// </summary>
        public JsonNode Shop(HttpMethod method, string path, string json = null)
        {
            // Credentials go in the query string, joined with & when the path already has a query.
            string uri = Com.WooCommerce_RestApi_Url + "/wp-json/wc/v3/" + path + (path.Contains('?') ? "&" : "?") + "consumer_key=ck_test&consumer_secret=cs_test";
            using var request = new HttpRequestMessage(method, uri);
            if (json != null)
            {
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }
            using var response = Http.Send(request);
            return JsonNode.Parse(response.Content.ReadAsStream());
        }

        public JsonNode Post(string path, string json) => Shop(HttpMethod.Post, path, json);

        public JsonNode Get(string path) => Shop(HttpMethod.Get, path);

        /// <summary>
        /// Runs sql on the database file with the values bound to @p0, @p1, ...
        /// </summary>
        public List<Dictionary<string, object>> SqlIn(string file, string sql, params object[] values)
        {
            using var connection = new SqliteConnection("Data Source=" + file);
            connection.Open();
            using var command = new SqliteCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + i, values[i]);
            }
            using var reader = command.ExecuteReader();
            var rows = new List<Dictionary<string, object>>();
            while (reader.Read())
            {
                // Microsoft.Data.Sqlite returns integer columns as long, which is why tests
                // compare with values such as 2L.
                rows.Add(Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName, reader.GetValue));
            }
            return rows;
        }

        public List<Dictionary<string, object>> Sql(string sql, params object[] values) => SqlIn(Db, sql, values);

        public void Dispose()
        {
            shop.StopAsync().GetAwaiter().GetResult();
            // Pooled connections hold the files open, and clearing them lets the folder delete
            // succeed.
            SqliteConnection.ClearAllPools();
            Directory.Delete(Dir, true);
        }
    }
}
