/*
 * Tests the promotion-to-LIM page end to end against the running site and the database it reads.
 * Each test rewrites the redeempointsetting table, fetches or posts back the page over HTTP, then
 * checks the returned HTML or the stored SendToLim values. Get must run before Post, because Post
 * copies the hidden fields from the last HTML held in the shared html field. ListedIds reads row
 * ids from that HTML, and Statuses reads the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using MySql.Data.MySqlClient;
using Xunit;

// Drives the running site (started by test.sh) as a browser does, on the database the site reads.
public class PromotionToLIMTests
{
    const string Url = "http://127.0.0.1:8080/PromotionToLIM/PromotionToLIM.aspx";
    const string ConnectionString = "Server=127.0.0.1;Port=3306;Database=posmysql;Uid=promotolim;Pwd=promotolim;CharSet=utf8mb4;SslMode=Disabled";
    readonly HttpClient client = new HttpClient();
    /// <summary>
    /// Holds the last page HTML; Get and Post overwrite it, and Post and ListedIds read it.
    /// </summary>
    string html;

    static void Sql(string sql)
    {
        using (var conn = new MySqlConnection(ConnectionString))
        using (var cmd = new MySqlCommand(sql, conn))
        {
            conn.Open();
            cmd.ExecuteNonQuery();
        }
    }

    // Empties the table, then adds rows "(id, type, from, to, status, activated, deleted)" with dates as SQL.
    static void Rows(params string[] rows)
    {
        Sql("DELETE FROM redeempointsetting");
        // With no rows the insert is skipped and the table stays empty; each row gets 'Redeem'
        // appended, so "1, 2, ..." becomes "(1, 2, ..., 'Redeem')".
        if (rows.Length > 0)
            Sql("INSERT INTO redeempointsetting (RedeemID, RedeemTypeID, RedeemFromDate, RedeemToDate, SendToLim, Activated, Deleted, RedeemName) VALUES "
                + string.Join(",", rows.Select(r => "(" + r + ", 'Redeem')")));
    }

    /// <summary>
    /// Reads only type-2 rows in RedeemID order, so the tests can compare the results as arrays by
    /// position.
    /// </summary>
    static int[] Statuses()
    {
        var result = new List<int>();
        using (var conn = new MySqlConnection(ConnectionString))
        using (var cmd = new MySqlCommand("SELECT SendToLim FROM redeempointsetting WHERE RedeemTypeID = 2 ORDER BY RedeemID", conn))
        {
            conn.Open();
            using (var reader = cmd.ExecuteReader())
                while (reader.Read())
                    result.Add(reader.GetInt32(0));
        }
        return result.ToArray();
    }

    void Get() => html = client.GetStringAsync(Url).Result;

    // Posts the page back with its own hidden fields, as the browser does.
    void Post(params (string, string)[] fields)
    {
        // The regex needs the attributes in the exact order name, id, value; the fields passed in
        // replace or add to the scraped ones.
        var form = Regex.Matches(html, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]+\" value=\"([^\"]*)\"")
            .ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
        foreach (var (name, value) in fields)
            form[name] = value;
        html = client.PostAsync(Url, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
    }

    /// <summary>
    /// Takes the id before "_1" in each row's link, so UpdateSingleRow('4_1',...) yields "4"; "_99"
    /// cancel links are not matched.
    /// </summary>
    string[] ListedIds() => Regex.Matches(html, @"UpdateSingleRow\('(\d+)_1'").Select(m => m.Groups[1].Value).ToArray();

    /// <summary>
    /// Formats today plus an offset as day/month/year to match the page, so Day(-7) is the date a
    /// week ago.
    /// </summary>
    static string Day(int days) => DateTime.Today.AddDays(days).ToString("dd/MM/yyyy");

    [Fact]
    public void ListShowsTodaysActiveRedemptionsWithStatusAndLinks()
    {
        // Rows 1–4 are type 2, active, not deleted and in force today. Row 5 is type 1, 6 ended
        // yesterday, 7 starts tomorrow, 8 is inactive and 9 is deleted, so only 1–4 should list.
        Rows("1, 2, CURDATE() - INTERVAL 7 DAY, NULL, 0, 1, 0",
             "2, 2, CURDATE(), CURDATE() + INTERVAL 30 DAY, 3, 1, 0",
             "3, 2, CURDATE() - INTERVAL 1 DAY, CURDATE(), 2, 1, 0",
             "4, 2, CURDATE(), NULL, 99, 1, 0",
             "5, 1, CURDATE(), NULL, 0, 1, 0",
             "6, 2, CURDATE() - INTERVAL 9 DAY, CURDATE() - INTERVAL 1 DAY, 0, 1, 0",
             "7, 2, CURDATE() + INTERVAL 1 DAY, NULL, 0, 1, 0",
             "8, 2, CURDATE(), NULL, 0, 0, 0",
             "9, 2, CURDATE(), NULL, 0, 1, 1");
        Sql("UPDATE redeempointsetting SET RedeemName = 'Tom''s Gift' WHERE RedeemID = 1");
        Get();
        Assert.Equal(new[] { "1", "2", "3", "4" }, ListedIds());
        Assert.Contains("ส่งรีดีมชั่นไปยัง LIM", html);
        // A NULL end date shows green bold Thai text; status 0 shows Pending with a Send link.
        Assert.Contains(Day(-7) + "</span></td><td><span style=\"color:green;font-weight: bold;\">ไม่มีกำหนด</span></td><td><span>Pending</span></td><td><a href=\"javascript:UpdateSingleRow('1_1','Tom\\u0027s Gift');\">Send</a>", html);
        // Status 3 shows Data Change in yellow with a Change link.
        Assert.Contains(Day(0) + "</span></td><td><span style=\"color:green;\">" + Day(30) + "</span></td><td><span style=\"color:yellow;\">Data Change.</span></td><td><a href=\"javascript:UpdateSingleRow('2_1','Redeem');\">Change</a>", html);
        Assert.Contains("Send to LIM success.</span></td><td><a href=\"javascript:UpdateSingleRow('3_1','Redeem');\">Re-Send</a>", html);
        // Status 99 shows Cancel LIM with a Send link plus a "_99" Cancel link.
        Assert.Contains("Cancel LIM.</span></td><td><a href=\"javascript:UpdateSingleRow('4_1','Redeem');\">Send</a></td><td><a href=\"javascript:UpdateSingleRow('4_99','Redeem');\">Cancel</a>", html);
        Assert.Contains("name=\"btnSubmit\"", html);

        // With no rows, the page shows its not-found text and hides btnSubmit.
        Rows();
        Get();
        Assert.Contains("ไม่พบข้อมูลที่ทำการค้นหา", html);
        Assert.DoesNotContain("name=\"btnSubmit\"", html);
    }

    [Fact]
    public void FilterShowsTheCheckedStatuses()
    {
        Rows("1, 2, CURDATE(), NULL, 1, 1, 0", "2, 2, CURDATE(), NULL, 2, 1, 0",
             "3, 2, CURDATE(), NULL, 3, 1, 0", "4, 2, CURDATE(), NULL, 99, 1, 0");
        Get();
        Post(("__EVENTTARGET", "cbListStatus$1"), ("cbListStatus$1", "3"));
        // Each checkbox click is its own postback, so the second post resends the first box to
        // keep it checked; statuses 3 and 2 then list rows 2 and 3.
        Post(("__EVENTTARGET", "cbListStatus$3"), ("cbListStatus$1", "3"), ("cbListStatus$3", "2"));
        Assert.Equal(new[] { "2", "3" }, ListedIds());
    }

    [Fact]
    public void SecondPageHoldsTheEleventhRowOn()
    {
        // Twelve rows that all list; a page shows ten, so Page$2 holds ids 11 and 12.
        Rows(Enumerable.Range(1, 12).Select(i => i + ", 2, CURDATE(), NULL, 0, 1, 0").ToArray());
        Get();
        Assert.Equal(10, ListedIds().Length);
        Post(("__EVENTTARGET", "GridRedeem"), ("__EVENTARGUMENT", "Page$2"));
        Assert.Equal(new[] { "11", "12" }, ListedIds());
    }

    [Fact]
    public void RowSendThenCancelAtLIM()
    {
        Rows("1, 2, CURDATE(), NULL, 0, 1, 0", "2, 2, CURDATE(), NULL, 0, 1, 0");
        Get();
        // The argument is "<id>_<status>": "2_1" stores 2 for row 2, and "2_99" later stores 99,
        // while row 1 stays 0.
        Post(("__EVENTTARGET", "MyServerSideFunction"), ("__EVENTARGUMENT", "2_1"));
        Assert.Contains("alert('Send Success');window.location = 'PromotionToLIM.aspx';", html);
        Assert.Equal(new[] { 0, 2 }, Statuses());
        Get();
        Post(("__EVENTTARGET", "MyServerSideFunction"), ("__EVENTARGUMENT", "2_99"));
        Assert.Contains("alert('Send Success')", html);
        Assert.Equal(new[] { 0, 99 }, Statuses());
    }

    [Fact]
    public void SendAllThenCancelAllAtLIM()
    {
        Rows("1, 2, CURDATE(), NULL, 0, 1, 0", "2, 2, CURDATE(), NULL, 3, 1, 0", "3, 2, CURDATE(), NULL, 99, 1, 0");
        Get();
        // Send All stores 2 for every listed row, whatever its status was (0, 3 or 99).
        Post(("btnSubmit", "Send All"));
        Assert.Contains("alert('Send Success')", html);
        Assert.Equal(new[] { 2, 2, 2 }, Statuses());
        // This post reuses the hidden fields from the Send All response.
        Post(("btnClear", "Cancel All"));
        Assert.Equal(new[] { 99, 99, 99 }, Statuses());
    }

    [Fact]
    public void RowDeletedAfterTheListLoadedFailsToSend()
    {
        Rows("1, 2, CURDATE(), NULL, 0, 1, 0");
        Get();
        // The row is deleted after the page loaded, so the send that follows reports failure.
        Sql("DELETE FROM redeempointsetting");
        Post(("__EVENTTARGET", "MyServerSideFunction"), ("__EVENTARGUMENT", "1_1"));
        Assert.Contains("alert('Send Failed')", html);
    }
}
