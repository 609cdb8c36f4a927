<%@ WebService Class="Example.Echo, Server" %>
