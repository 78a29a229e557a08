// Stand-in for the ipstack lookup service: GET /check?access_key=KEY answers the caller's address
// and its continent from the --ranges table (CIDR=Continent,...), or the service's error body
// when the key is not --key.
using System.Net;

var app = WebApplication.Create(args);
var ranges = (app.Configuration["ranges"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)
    .Select(range => range.Split('=')).Select(pair => (Network: IPNetwork.Parse(pair[0]), Continent: pair[1])).ToList();

app.MapGet("/check", (HttpContext context) =>
{
    if (context.Request.Query["access_key"] != app.Configuration["key"])
    {
        return Results.Json(new { success = false, error = new { code = 101, type = "invalid_access_key" } });
    }
    var ip = context.Connection.RemoteIpAddress;
    var continent = ranges.FirstOrDefault(range => range.Network.Contains(ip)).Continent;
    return Results.Json(new { ip = ip.ToString(), continent_name = continent });
});

app.Run();
