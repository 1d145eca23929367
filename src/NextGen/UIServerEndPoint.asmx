<%@ WebService Language="C#" Class="NextGen.UIServerEndPoint" %>
