<%@ WebService Language="C#" Class="NextGen.AutoCompleteService" %>
