<%@ WebHandler Language="C#" Class="NextGen.Services.MapService" %>
