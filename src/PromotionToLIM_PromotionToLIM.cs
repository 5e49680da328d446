/*
 * Lists the redemption settings that are active today in a paged grid and lets the user push them
 * to the remote LIM service one at a time or all at once. On first load the status filter is built
 * and every active row is shown; ticking statuses re-queries with an IN filter. Each row gets Send
 * and Cancel links whose postback reaches Page_Load, which hands the argument to updateSingleRow.
 * The two buttons call updateAllRow instead. Both paths POST to the loyalty service and turn its
 * pipe-separated reply into a browser alert, while Session["dtData"] keeps the last result for
 * paging.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using MySql.Data.MySqlClient;
using System.Data.SqlClient;
using POSMySQL.POSControl;

using System.Net;
using System.Web.Configuration;

public partial class PromotionToLIM_PromotionToLIM : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    protected System.Web.UI.WebControls.Label Label1;
    protected System.Web.UI.WebControls.Label lbHeader;
    protected System.Web.UI.WebControls.Label lbAuthenStatus;
    protected System.Web.UI.WebControls.CheckBoxList cbListStatus;
    protected System.Web.UI.WebControls.GridView GridRedeem;
    protected System.Web.UI.UpdatePanel UpdatePanel1;
    protected System.Web.UI.WebControls.Button btnSubmit;
    protected System.Web.UI.WebControls.Button btnClear;

    #region PropertyProfile
    protected System.Web.Profile.DefaultProfile Profile
    {
        get
        {
            return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
        }
    }
    #endregion
    #region PropertyApplication
    protected ASP.GlobalParam ApplicationInstance
    {
        get
        {
            return ((ASP.GlobalParam)(this.Context.ApplicationInstance));
        }
    }
    #endregion
    /// <summary>
    /// Shared by showData and OnUnload; showData replaces it with a fresh connection on every
    /// query.
    /// </summary>
    MySqlConnection Conn = new MySqlConnection();
    POSMySQL.POSControl.CDBUtil objDB = new POSMySQL.POSControl.CDBUtil();
    public string optionCmd = "";
    public string script = "";
    /// <summary>
    /// A missing LangID defaults to 2, and labels are set on every request, postbacks included.
    /// </summary>
    protected void Page_Load(object sender, System.EventArgs e)
    {
        if (Session["LangID"] == null)
        {
            Session["LangID"] = 2;
        }
        int lang = Convert.ToInt32(Session["LangID"]);
        this.setLbTheme(lang);

        if (!IsPostBack)
        {            
            createCBListStatus();
            this.showData("", "-1");
        }
        else
        {
            string eventTarget = "";
            string eventArgument = "";
            // postEventSourceID and postEventArgumentID are the Page's __EVENTTARGET and
            // __EVENTARGUMENT form field names; a missing field becomes an empty string so the
            // comparison below never meets null.
            if (Request[postEventSourceID] == null)
                eventTarget = string.Empty;
            else
            {
                eventTarget = Request[postEventSourceID];
            }

            if (Request[postEventArgumentID] == null)
                eventArgument = string.Empty;
            else
            {
                eventArgument = Request[postEventArgumentID];
            }

            // Only postbacks raised with this target name reach updateSingleRow; the argument has
            // the form "id_status", for example "R01_99".
            if (eventTarget == "MyServerSideFunction")
            {
                updateSingleRow(eventArgument);
            }
        }

    }

    protected override void OnUnload(EventArgs e)
    {
        base.OnUnload(e);
        // Closes whatever connection Conn holds at page end, even when showData already closed it
        // in its finally block.
        this.Conn.Close();
    }
    /// <summary>
    /// Language 2 gets the first label set and any other value gets English; the column indexes
    /// must match the grid's column order, which RowDataBound relies on too.
    /// </summary>
    protected void setLbTheme(int lang)
    {
        if (lang == 2)
        {
            this.lbHeader.Text = "ส่งรีดีมชั่นไปยัง LIM";
            this.lbAuthenStatus.Text = "สถานะ";
            this.GridRedeem.EmptyDataText = "ไม่พบข้อมูลที่ทำการค้นหา";

            this.GridRedeem.Columns[0].HeaderText = "รหัสรายการ";
            this.GridRedeem.Columns[1].HeaderText = "ชื่อรายการ";
            this.GridRedeem.Columns[2].HeaderText = "ประเภทรายการ";
            this.GridRedeem.Columns[3].HeaderText = "คะแนน";
            this.GridRedeem.Columns[4].HeaderText = "เริ่มวันที่";
            this.GridRedeem.Columns[5].HeaderText = "สิ้นสุดวันที่";
            this.GridRedeem.Columns[6].HeaderText = "สถานะ";
        }
        else
        {
            this.lbHeader.Text = "Send Redemption To LIM";
            this.lbAuthenStatus.Text = "Status";
            this.GridRedeem.EmptyDataText = "No Data.";

            this.GridRedeem.Columns[0].HeaderText = "Redeem ID";
            this.GridRedeem.Columns[1].HeaderText = "Redeem Name";
            this.GridRedeem.Columns[2].HeaderText = "Description";
            this.GridRedeem.Columns[3].HeaderText = "Redeem Point";
            this.GridRedeem.Columns[4].HeaderText = "Start Date";
            this.GridRedeem.Columns[5].HeaderText = "End Date";
            this.GridRedeem.Columns[6].HeaderText = "Status";
        }

    }

    /// <summary>
    /// Each item's value is set right after its own insert, so every label keeps its value although
    /// later inserts shift positions. Traced: [Pending] then [Pending, Send] then [Pending, Data
    /// Change, Send] then [Pending, Data Change, Not Send, Send], with values 1, 3, 99, 2.
    /// </summary>
    protected void createCBListStatus()
    {
        this.cbListStatus.Items.Insert(0, "Pending");
        this.cbListStatus.Items[0].Value = "1";

        this.cbListStatus.Items.Insert(1, "Send");
        this.cbListStatus.Items[1].Value = "2";

        this.cbListStatus.Items.Insert(1, "Data Change");
        this.cbListStatus.Items[1].Value = "3";

        this.cbListStatus.Items.Insert(2, "Not Send");
        this.cbListStatus.Items[2].Value = "99";
           
    }

    /// <summary>
    /// status is a comma-separated list of SendToLim codes, or "-1" for no status filter; option is
    /// not read.
    /// </summary>
    public void showData(string option, string status)
    {
        try
        {
            Conn = objDB.EstablishConnection();
            string strSql = "SELECT * FROM redeempointsetting WHERE 1=1";   
            strSql = strSql + "\r\n" +" AND Deleted = 0"; 
            strSql = strSql + "\r\n" + " AND RedeemTypeID = 2";   
            strSql = strSql + "\r\n" + " AND Activated = 1";    
            // Both date bounds use today's date as yyyy-MM-dd, so a row is listed when it started
            // on or before today and ends today or later; a NULL end date counts as open-ended.
            strSql = strSql + "\r\n" + " AND RedeemFromDate <= '" + DateTime.Now.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) + "'";   
            strSql = strSql + "\r\n" + " AND (RedeemToDate >= '" + DateTime.Now.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) + "' OR RedeemToDate IS NULL)"; 
            if (status != "-1")
            {
                // The status text is pasted straight into the IN list, for example "1,99" gives
                // IN(1,99).
                strSql = strSql + "\r\n" + " AND SendToLim IN(" + status + ")"; 
            }
            

            DataTable dt = objDB.List(strSql, Conn);
            // Saved so GridRedeem_PageIndexChanging can rebind without querying again.
            Session["dtData"] = dt;
            GridRedeem.DataSource = dt;
            GridRedeem.DataBind();
            // The submit button appears only when at least one row matched.
            if (dt.Rows.Count == 0)
            {
                this.btnSubmit.Visible = false;
            }
            else
            {
                this.btnSubmit.Visible = true;
            }
        }
        catch (Exception)
        {
            // Any failure leaves the grid and button as they were and shows nothing to the user.
            return;
        }
        finally
            {
               this.Conn.Close();
            }
    }

    protected void GridRedeem_PageIndexChanging(object sender, GridViewPageEventArgs e)
    {
        GridRedeem.PageIndex = e.NewPageIndex;
        // Rebinds from the session copy, so paging shows the last filter's rows as of that query,
        // not fresh data.
        GridRedeem.DataSource = (DataTable)Session["dtData"];
        GridRedeem.DataBind();
    }

    protected void GridRedeem_RowDataBound(object sender, GridViewRowEventArgs e)
    {

        string sendParam = "";
        string sendButtonText = "";
        
        // Header, footer and pager rows are left alone.
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            e.Row.Attributes.Add("onmouseover", "currentcolor=this.style.backgroundColor;this.style.backgroundColor='#CCCCCC'");
            e.Row.Attributes.Add("onmouseout", "this.style.backgroundColor=currentcolor");

            // Cell 4 holds the bound start date text, parsed with the server's current culture.
            DateTime startDate =  Convert.ToDateTime(e.Row.Cells[4].Text);
            e.Row.Cells[4].Text = startDate.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);

            // A null or empty bound value renders as "&nbsp;", which marks an open-ended setting.
            if (e.Row.Cells[5].Text != "&nbsp;")
            {
                DateTime endDate = Convert.ToDateTime(e.Row.Cells[5].Text);
                e.Row.Cells[5].Text = endDate.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);

                // An end date before today paints both dates red and bold; otherwise both are
                // green.
                if (endDate < DateTime.Today)
                {
                    e.Row.Cells[4].Text = "<span style=\"color:red;font-weight: bold;\">" + e.Row.Cells[4].Text + "</span>";
                    e.Row.Cells[5].Text = "<span style=\"color:red;font-weight: bold;\">" + e.Row.Cells[5].Text + "</span>";
                }
                else
                {
                    e.Row.Cells[4].Text = "<span style=\"color:green;\">" + e.Row.Cells[4].Text + "</span>";
                    e.Row.Cells[5].Text = "<span style=\"color:green;\">" + e.Row.Cells[5].Text + "</span>";
                }
           }
            else
            {
                e.Row.Cells[4].Text = "<span style=\"color:green;\">" + e.Row.Cells[4].Text + "</span>";
                // Open-ended rows show a fixed label in place of an end date.
                e.Row.Cells[5].Text = "<span style=\"color:green;font-weight: bold;\">ไม่มีกำหนด</span>";
            }

            // SendToLim codes map to a status label and link text: 0 or 1 Pending with Send, 3
            // Data Change with Change, 99 Cancel with Send, 2 success with Re-Send. Any other code
            // keeps its raw text and leaves the link text empty.
            if (e.Row.Cells[6].Text == "0" || e.Row.Cells[6].Text == "1")
            {
                e.Row.Cells[6].Text = "<span>Pending</span>";
                sendButtonText = "Send";
            }
            else if (e.Row.Cells[6].Text == "3")
            {
                e.Row.Cells[6].Text = "<span style=\"color:yellow;\">Data Change.</span>";
                sendButtonText = "Change";
            }
            else if (e.Row.Cells[6].Text == "99")
            {
                e.Row.Cells[6].Text = "<span style=\"color:red;\">Cancel LIM.</span>";
                sendButtonText = "Send";
            }
            else if (e.Row.Cells[6].Text == "2")
            {
                e.Row.Cells[6].Text = "<span style=\"color:green;\">Send to LIM success.</span>";
                sendButtonText = "Re-Send";
            }

            // The cell text arrives HTML-encoded, so it is decoded first, then escaped for a
            // JavaScript string. A % is doubled to %25 because a javascript: URL is
            // percent-decoded before it runs, and the whole value is finally encoded for the href
            // attribute.
            string redeemName = HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(HttpUtility.HtmlDecode(e.Row.Cells[1].Text)).Replace("%", "%25"));
            // The quote and comma split the call into two arguments, for example
            // UpdateSingleRow('R01_1','Gift') for row R01; the suffix after the underscore is the
            // status sent to LIM.
            sendParam = e.Row.Cells[0].Text + "_1','" + redeemName;
            e.Row.Cells[7].Text = "<a href=\"javascript:UpdateSingleRow('" + sendParam + "');\">" + sendButtonText + "</a>";

            // Cancel builds the same call with status 99.
            sendParam = e.Row.Cells[0].Text + "_99','" + redeemName ;
            e.Row.Cells[8].Text = "<a href=\"javascript:UpdateSingleRow('" + sendParam + "');\">Cancel</a>";
        }
    }

    /// <summary>
    /// Sends every row with status 1, with no redeem id in the request.
    /// </summary>
    protected void btnSubmit_Click(object sender, EventArgs e)
    {
        updateAllRow("1");
        
    }

    protected void btnClear_Click(object sender, EventArgs e)
    {
        // Sends every row with status 99.
        updateAllRow("99");
    }

    /// <summary>
    /// Joins the values of the checked items in list order with commas, for example Pending and Not
    /// Send give "1,99"; with none checked, "-1" lists every status.
    /// </summary>
    protected void cbListStatus_SelectedIndexChanged(object sender, System.EventArgs e)
    {
        string status = "";
        int cnt = 0;
        for (int i = 0; i < cbListStatus.Items.Count; i++)
        {
            if (cbListStatus.Items[i].Selected)
            {
                cnt++;

                if (cnt != 1)
                    status = status + ",";

                status = status + cbListStatus.Items[i].Value;
            }
        }
        if (status == "")
            status = "-1";

        showData("", status);

    }

    /// <summary>
    /// Expects id as "redeemId_status". Split gives arrID[0] as the id and arrID[1] as the status;
    /// with no underscore, arrID[1] throws and ends in the No Response alert.
    /// </summary>
    protected void updateSingleRow(string id)
    {
        
        try
        {
            string strSend = "";
            string returnStatus = "99";
            int rowCnt = 0;  
            
            string[] arrID = id.Split('_');
            
            

            // Sends only when the id matches cell 0 of a row in GridRedeem.Rows, which holds just
            // the rows of the grid's current page.
            foreach (GridViewRow row in GridRedeem.Rows)
            {
                if (row.Cells[0].Text == arrID[0])
                {
                    rowCnt++;
                }
            }
            
            string[] arrReturn = null;

            if (rowCnt != 0)
            {
                // The host comes from the LoyaltyServiceName app setting; action=1 targets a
                // single redeem id, and both values are URL-escaped.
                string url = "http://" + WebConfigurationManager.AppSettings["LoyaltyServiceName"].ToString() + "/SyncRedemptionToLIM.aspx?action=1&redeemid=" + Uri.EscapeDataString(arrID[0]) + "&redeemstatus=" + Uri.EscapeDataString(arrID[1]);
                string strpostdata = string.Format(url, "10.6.80.11");
                System.Net.HttpWebRequest webHttpRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(strpostdata);
                webHttpRequest.Method = "POST";
                webHttpRequest.ContentType = "application/x-www-form-urlencoded";
                webHttpRequest.Credentials = System.Net.CredentialCache.DefaultCredentials;
                // The POST carries no body; opening and closing the request stream sends it empty
                // before the response is read.
                System.IO.Stream postData = webHttpRequest.GetRequestStream();

                postData.Close();
                System.Net.WebResponse resp = webHttpRequest.GetResponse();
                postData = resp.GetResponseStream();
                System.IO.StreamReader sr = new System.IO.StreamReader(postData, System.Text.Encoding.Default);
                //读取服务器返回信息

                strSend = sr.ReadToEnd();
                
                sr.Close();
                // The raw reply is written into the page output ahead of the alert script.
                Response.Write(strSend);
                resp.Close();
                arrReturn = strSend.Split('|');

                // Only the text before the first '|' counts, with line breaks and spaces removed.
                // "00" alerts success and reloads the page to show new statuses, "99" alerts
                // failure, and any other code gives no alert.
                returnStatus = arrReturn[0].Replace("\r", "").Replace("\n", "").Trim();
                if (returnStatus == "00")
                {
                    this.Page.ClientScript.RegisterClientScriptBlock(Page.GetType(), "Alert", "<script type=\"text/javascript\">alert('Send Success');window.location = 'PromotionToLIM.aspx';</script>");
                }
                else if (returnStatus == "99")
                {
                    this.Page.ClientScript.RegisterClientScriptBlock(Page.GetType(), "Alert", "<script type=\"text/javascript\">alert('Send Failed');</script>");
                }

                
            }

            
        }
        catch (Exception)
        {
            // Network errors, missing settings, a bad id and HTTP error responses all end here.
            this.Page.ClientScript.RegisterClientScriptBlock(Page.GetType(), "Alert", "<script type=\"text/javascript\">alert('No Response');</script>");
        }
    }

    /// <summary>
    /// Takes the same request-and-reply path as updateSingleRow but with action=0 and no redeem id,
    /// so it needs no matching grid row.
    /// </summary>
    protected void updateAllRow(string status)
    {
        string strSend = "";
        string returnStatus = "99";        
        string[] arrReturn = null;

        try
        {
            string url = "http://" + WebConfigurationManager.AppSettings["LoyaltyServiceName"].ToString() + "/SyncRedemptionToLIM.aspx?action=0&redeemstatus=" + Uri.EscapeDataString(status);
            string strpostdata = string.Format(url, "10.6.80.11");
            System.Net.HttpWebRequest webHttpRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(strpostdata);
            webHttpRequest.Method = "POST";
            webHttpRequest.ContentType = "application/x-www-form-urlencoded";
            webHttpRequest.Credentials = System.Net.CredentialCache.DefaultCredentials;
            System.IO.Stream postData = webHttpRequest.GetRequestStream();

            postData.Close();
            System.Net.WebResponse resp = webHttpRequest.GetResponse();
            postData = resp.GetResponseStream();
            System.IO.StreamReader sr = new System.IO.StreamReader(postData, System.Text.Encoding.Default);
            //读取服务器返回信息

            strSend = sr.ReadToEnd();

            sr.Close();
            Response.Write(strSend);
            resp.Close();
            arrReturn = strSend.Split('|');

            returnStatus = arrReturn[0].Replace("\r", "").Replace("\n", "").Trim();
            if (returnStatus == "00")
            {
                this.Page.ClientScript.RegisterClientScriptBlock(Page.GetType(), "Alert", "<script type=\"text/javascript\">alert('Send Success');window.location = 'PromotionToLIM.aspx';</script>");
            }
            else if (returnStatus == "99")
            {
                this.Page.ClientScript.RegisterClientScriptBlock(Page.GetType(), "Alert", "<script type=\"text/javascript\">alert('Send Failed');</script>");
            }
        }
        catch (Exception)
        {
            this.Page.ClientScript.RegisterClientScriptBlock(Page.GetType(), "Alert", "<script type=\"text/javascript\">alert('No Response');</script>");
        }
    }

}
