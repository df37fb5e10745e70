<%@ Page Language="C#" %>
<html><body>Web</body></html>
