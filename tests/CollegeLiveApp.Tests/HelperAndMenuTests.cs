/*
 * Checks two pieces of the app directly, outside the screen flow. The request helper is checked
 * against a local HttpListener that the test answers by hand, then against the session's own
 * server. The menu check reads the grid slots that MenuBuilder gave each tile. Each test signs in
 * through a Session, which the using statement disposes at the end.
 */
using System.Net;
using System.Net.Sockets;
using DeviceStandIn;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using SELDEVEX;
using Xunit;

namespace CollegeLiveApp.Tests;

/// <summary>The rules the jobs rest on: the request helper's headers and problem messages, the menu's slots.</summary>
public class HelperAndMenuTests
{
    /// <summary>
    /// Walks the helper through four outcomes: a hand-answered 404, a success, an expired token and
    /// no connection. After each one it checks the ConnectionProblem value kept in storage.
    /// </summary>
    [Fact]
    public async Task RequestHelperSendsTheSessionHeadersAndStoresEachProblem()
    {
        // This user is the one whose student choice gives a StudentRef, so every session header
        // below has a value to send.
        using var session = new Session();
        session.SignIn("ben", "banana");
        await SecureStorage.SetAsync("AcademicYearID", "2025");
        await SecureStorage.SetAsync("AcademicYearCode", "25/26");
        await SecureStorage.SetAsync("StudentRef", "S2002");
        // Binding to port 0 lets the OS choose a free port. The listener is stopped at once so
        // that the HttpListener can take that port and serve as the server the test answers
        // itself.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://localhost:{port}/");
        listener.Start();
        await SecureStorage.SetAsync("WebAPIURL", $"http://localhost:{port}");

        // The task is not awaited yet, because the request only completes once the test has read
        // it from the listener and replied. The space in the search text arrives encoded as a plus
        // sign.
        var sent = WebAPIRequestHelper.GetRequestAsync("PageBuilder", "GetPageMenu", new() { new("SearchText", "x y") }, true);
        var context = await listener.GetContextAsync();
        Assert.Equal("/api/PageBuilder/GetPageMenu?SearchText=x+y", context.Request.RawUrl);
        Assert.Equal("Authorization " + session.Stored("AuthenticatonToken"), context.Request.Headers["Authorization"]);
        Assert.Equal("3.0.0", context.Request.Headers["VersionNumber"]);
        Assert.Equal("True", context.Request.Headers["CheckVersionNumber"]);
        Assert.Equal("2025", context.Request.Headers["AcademicYearID"]);
        Assert.Equal("25/26", context.Request.Headers["AcademicYearCode"]);
        Assert.Equal("S2002", context.Request.Headers["StudentRef"]);
        // A 404 sent back by hand is enough to get the helper's reason phrase about installing the
        // latest version.
        context.Response.StatusCode = 404;
        context.Response.Close();
        var response = await sent;
        Assert.Equal("Please ensure you have installed the latest version of the City College Live App", response.ReasonPhrase);
        // The stored problem is the connection-error prefix followed by the same reason phrase.
        Assert.Equal("There was a connection error with the server: " + response.ReasonPhrase, session.Stored("ConnectionProblem"));

        // Pointing back at the session's server gives a success, and a success resets the stored
        // problem to an empty string.
        await SecureStorage.SetAsync("WebAPIURL", "http://localhost:5080");
        Assert.Equal(HttpStatusCode.OK, (await WebAPIRequestHelper.GetRequestAsync("Account", "CustomerSessionVariables", null, true)).StatusCode);
        Assert.Equal("", session.Stored("ConnectionProblem"));

        // A token the server does not accept comes back as 401 with the log-out-and-in message in
        // place of the reason phrase.
        await SecureStorage.SetAsync("AuthenticatonToken", "expired");
        response = await WebAPIRequestHelper.PostRequestAsync("NotificationLive", "SaveNotificationOpened", new vNotificationView { NotificationID = 5 }, true);
        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        Assert.Equal("Your Username and Password are no longer valid. Please try logging out of the App and logging back in again.", response.ReasonPhrase);

        // With the phone offline, no request is sent; the helper answers NotFound and stores the
        // no-internet problem.
        Phone.Online = false;
        response = await WebAPIRequestHelper.PostRequestAsync("NotificationLive", "SaveNotificationOpened", new vNotificationView { NotificationID = 5 }, true);
        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        Assert.Equal("There was a connection error with the server: You have no internet connection.", session.Stored("ConnectionProblem"));
    }

    /// <summary>Each tile's (row, column, span) by its name, as MenuBuilder placed it.</summary>
    static Dictionary<string, (int, int, int)> Tiles() => Phone.Elements.OfType<Border>().ToDictionary(
        b => ((IVisualTreeElement)b).GetVisualTreeDescendants().OfType<Label>().First().Text,
        b => (Grid.GetRow(b), Grid.GetColumn(b), Grid.GetColumnSpan(b)));

    /// <summary>
    /// A parent tile spans two columns, a child tile spans one. The tiles are checked by row,
    /// column and span, both on the main menu and inside a parent.
    /// </summary>
    [Fact]
    public void MenuTilesTakeTheirSlots()
    {
        using var session = new Session();
        session.SignIn();
        session.Do("tap btnMainMenu");
        // A parent takes a whole row, its children one slot each, and the next parent a new row.
        Assert.Equal(new Dictionary<string, (int, int, int)>
        {
            // Attendance is the child of Student Info, so it sits at row 2 with span 1, and Forms
            // starts a new row 3.
            ["Timetable"] = (0, 0, 2), ["Student Info"] = (1, 0, 2), ["Attendance"] = (2, 0, 1), ["Forms"] = (3, 0, 2),
        }, Tiles());

        session.Do("tap Student Info");
        Assert.Equal(new Dictionary<string, (int, int, int)>
        {
            // Inside Student Info, the back tile and the Attendance parent are both reported at
            // row 0, column 0, each spanning two columns.
            ["Back to Main Menu"] = (0, 0, 2), ["Attendance"] = (0, 0, 2), ["Attendance Detail"] = (1, 0, 1), ["College Website"] = (2, 0, 2),
        }, Tiles());

        session.Do("tap btnMainMenu");
        // Forms is among the matches even though its name has no "e", so the search does not match
        // on tile names alone.
        session.Do("type SearchMenu e");
        session.Do("tap btnSearch");
        // A search lists every match by name, one to a row, whatever its level.
        Assert.Equal(new[] { "Attendance", "Attendance Detail", "College Website", "Forms", "Student Info", "Timetable" },
            Tiles().OrderBy(t => t.Value.Item1).Select(t => t.Key));
        // In search results every tile starts at column 0 and spans both columns.
        Assert.All(Tiles().Values, t => Assert.Equal((0, 2), (t.Item2, t.Item3)));
    }
}
