<%@ Page Language="C#" %>
<html><head><title>Login</title></head>
<body>
<form id="LoginForm">
<label>User name <input type="text" id="UserNameField" name="UserNameField" /></label>
<label>Password <input type="password" id="PasswordField" name="PasswordField" /></label>
<input type="button" id="LoginButton" value="Log in" />
</form>
</body></html>
