// Stand-in for the vendor's update site: serves the files of wwwroot/ on 127.0.0.1 only.
// Requests sent to it as a proxy (http_proxy) are answered with the file at the request's path.
using Microsoft.AspNetCore.Builder;

var app = WebApplication.Create(args);
app.UseStaticFiles();
app.Run("http://127.0.0.1:5080");
