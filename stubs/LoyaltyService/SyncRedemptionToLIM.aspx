<%-- Stand-in for the Loyalty service's SyncRedemptionToLIM.aspx, the server that pushes redemptions to LIM.
     It records in redeempointsetting what LIM now holds: redeemstatus 1 sets SendToLim to 2 (sent), 99 sets it to 99
     (cancelled), for one RedeemID (action=1) or for every activated, undeleted RedeemTypeID 2 row (action=0).
     It answers "00|" when it changed at least one row, "99|" when it changed none. --%>
<%@ Page Language="C#" %>
<%@ Import Namespace="MySql.Data.MySqlClient" %>
<%@ Import Namespace="System.Web.Configuration" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        string status = Request.QueryString["redeemstatus"];
        int changed = 0;
        if (status == "1" || status == "99")
        {
            string sql = "UPDATE redeempointsetting SET SendToLim = @SendToLim WHERE ";
            if (Request.QueryString["action"] == "1")
                sql = sql + "RedeemID = @RedeemID";
            else
                sql = sql + "RedeemTypeID = 2 AND Activated = 1 AND Deleted = 0";
            using (MySqlConnection conn = new MySqlConnection(WebConfigurationManager.ConnectionStrings["POSMySQL"].ConnectionString))
            using (MySqlCommand cmd = new MySqlCommand(sql, conn))
            {
                cmd.Parameters.AddWithValue("@SendToLim", status == "1" ? 2 : 99);
                cmd.Parameters.AddWithValue("@RedeemID", Request.QueryString["redeemid"]);
                conn.Open();
                changed = cmd.ExecuteNonQuery();
            }
        }
        Response.Write(changed > 0 ? "00|" : "99|");
    }
</script>
