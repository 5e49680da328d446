<%@ Page Language="C#" AutoEventWireup="true" Inherits="PromotionToLIM_PromotionToLIM" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>PromotionToLIM</title>
    <script type="text/javascript">
        function UpdateSingleRow(id, name) {
            __doPostBack('MyServerSideFunction', id);
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <h2><asp:Label ID="lbHeader" runat="server" /></h2>
        <asp:Label ID="Label1" runat="server" />
        <asp:UpdatePanel ID="UpdatePanel1" runat="server">
            <ContentTemplate>
                <asp:Label ID="lbAuthenStatus" runat="server" />
                <asp:CheckBoxList ID="cbListStatus" runat="server" RepeatDirection="Horizontal" AutoPostBack="true"
                    OnSelectedIndexChanged="cbListStatus_SelectedIndexChanged" />
                <asp:GridView ID="GridRedeem" runat="server" AutoGenerateColumns="false" AllowPaging="true" PageSize="10"
                    OnPageIndexChanging="GridRedeem_PageIndexChanging" OnRowDataBound="GridRedeem_RowDataBound">
                    <Columns>
                        <asp:BoundField DataField="RedeemID" />
                        <asp:BoundField DataField="RedeemName" />
                        <asp:BoundField DataField="Description" />
                        <asp:BoundField DataField="RedeemPoint" />
                        <asp:BoundField DataField="RedeemFromDate" />
                        <asp:BoundField DataField="RedeemToDate" />
                        <asp:BoundField DataField="SendToLim" />
                        <asp:TemplateField />
                        <asp:TemplateField />
                    </Columns>
                </asp:GridView>
                <asp:Button ID="btnSubmit" runat="server" Text="Send All" OnClick="btnSubmit_Click" />
                <asp:Button ID="btnClear" runat="server" Text="Cancel All" OnClick="btnClear_Click" />
            </ContentTemplate>
            <Triggers>
                <asp:PostBackTrigger ControlID="btnSubmit" />
                <asp:PostBackTrigger ControlID="btnClear" />
            </Triggers>
        </asp:UpdatePanel>
    </form>
</body>
</html>
