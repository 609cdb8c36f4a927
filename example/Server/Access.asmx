<%@ WebService Class="Example.Access, Server" %>
