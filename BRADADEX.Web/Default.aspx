<%@ Page Language="C#" AutoEventWireup="true" Inherits="BRADADEX.Web.ViewCustomer" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>BRADADEX - View Customer</title>
</head>
<body>
    <form id="viewCustomerForm" runat="server">
        <h1>View Customer</h1>
        <p><asp:Label ID="errorLabel" runat="server" ForeColor="Red" EnableViewState="false" /></p>
        <p>
            Customer: <asp:DropDownList ID="customerDropDownList" runat="server" />
            <asp:Button ID="viewDetailsButton" runat="server" Text="View details" />
        </p>
        <table>
            <tr><td>Company name</td><td><asp:Label ID="companyNameLabel" runat="server" EnableViewState="false" /></td></tr>
            <tr><td>Contact name</td><td><asp:Label ID="contactNameLabel" runat="server" EnableViewState="false" /></td></tr>
            <tr><td>Contact title</td><td><asp:Label ID="contactTitleLabel" runat="server" EnableViewState="false" /></td></tr>
            <tr><td>Address</td><td><asp:Label ID="addressLabel" runat="server" EnableViewState="false" /></td></tr>
            <tr><td>City</td><td><asp:Label ID="cityLabel" runat="server" EnableViewState="false" /></td></tr>
            <tr><td>Region</td><td><asp:Label ID="regionLabel" runat="server" EnableViewState="false" /></td></tr>
            <tr><td>Postal code</td><td><asp:Label ID="postalCodeLabel" runat="server" EnableViewState="false" /></td></tr>
            <tr><td>Country</td><td><asp:Label ID="countryLabel" runat="server" EnableViewState="false" /></td></tr>
            <tr><td>Phone</td><td><asp:Label ID="phoneLabel" runat="server" EnableViewState="false" /></td></tr>
            <tr><td>Fax</td><td><asp:Label ID="faxLabel" runat="server" EnableViewState="false" /></td></tr>
        </table>
    </form>
</body>
</html>
