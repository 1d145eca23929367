<%@ Page Language="C#" %>
<html><head><title>Home</title></head><body><div id="home"></div></body></html>
