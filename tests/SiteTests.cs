/*
 * End-to-end tests that act through HTTP clients, each with its own cookie jar, and then check the
 * SQLite database and the image files directly. Course and Album insert rows, User registers an
 * account and can make it an admin, and Photo uploads the test JPEG into a new album. Redirects
 * are not followed, so a redirect's target comes back in place of a page body. Errors can
 * therefore be checked by the URL's ending.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Xunit;

// Drives the site that run.sh started (SITE_URL) and reads its database and files (SITE_DIR).
public class SiteTests
{
    static readonly string Dir = Environment.GetEnvironmentVariable("SITE_DIR");
    static readonly byte[] Jpeg = File.ReadAllBytes("photo.jpg"); // 1200x800, with EXIF

    [Fact]
    public async Task RegisterSignInAndOutWithRoles()
    {
        var user = await User("jana");
        Assert.Contains("Přihlášen: jana", await Get(user, "/"));
        // A non-admin asking for album administration gets a redirect whose Location contains the
        // login page.
        Assert.Contains("/Account/Login", await Get(user, "/Album"));
        Assert.Contains("<h1>Správa alb", await Get(await User("spravce", true), "/Album"));
        await Post(user, "/Account/LogOff");
        // A wrong password shows the login page again with the error from ModelState.
        Assert.Contains("heslo není správné", await Post(user, "/Account/Login", "UserName", "jana", "Password", "jiné"));
        await Post(user, "/Account/Login", "UserName", "jana", "Password", "heslo");
        Assert.Contains("Přihlášen: jana", await Get(user, "/"));
    }

    [Fact]
    public async Task CoursesListTheirYearsAndAYearsAlbums()
    {
        // Album(first) takes the default year 2013, so the first course has albums in 2013 and
        // 2014.
        string first = Course(), second = Course(), album = Album(first);
        Album(first, "2014");
        Album(second, "2015");
        var index = await Get(Client(), "/");
        Assert.All(new[] { $"2013&courseId={first}", $"2014&courseId={first}", $"2015&courseId={second}" }, year => Assert.Contains("year=" + year, index));
        var detail = await Get(Client(), $"/Archive/CourseDetail?year=2013&courseId={first}");
        // Joining every AlbumDetail link must give exactly one link, so the first course's 2014
        // album must not be listed under 2013.
        Assert.Equal($"AlbumDetail/{album}", string.Join(" ", Regex.Matches(detail, @"AlbumDetail/\d+")));
    }

    [Fact]
    public async Task UploadWritesThreeImagesRefusesWhatItMustAndDeleteRemovesThem()
    {
        var user = await User("autor");
        var (photo, album) = await Photo(user);
        var files = Files(photo);
        // Download must return the uploaded bytes unchanged.
        Assert.Equal(Jpeg, await user.GetByteArrayAsync($"/Archive/Download/{photo}"));
        // From the 1200x800 test photo, the display copy is scaled by 0.75 to 900x600, which keeps
        // the 3:2 ratio, and the thumbnail is a 263x263 square.
        Assert.Equal((900, 600), Size(files[1]));
        Assert.Equal((263, 263), Size(files[2]));
        Assert.Equal("Nová fotografie", Event(photo));
        Assert.EndsWith("/Error/OnlyJpg", await Upload(user, album, "text"u8.ToArray()));
        // An all-zero file is not a JPEG either, yet FileTooBig is expected, so size is checked
        // before type; 5,300,000 bytes is more than 5 MB whether that means 5,000,000 or
        // 5,242,880.
        Assert.EndsWith("/Error/FileTooBig", await Upload(user, album, new byte[5300000]));
        Assert.EndsWith("/Error/AlbumClosed", await Upload(user, Album(active: false), Jpeg));
        // The count stays 1 afterwards, so a photo whose name is one character long is refused.
        await Upload(user, album, Jpeg, "X");
        Assert.Equal("1", Sql("SELECT count(*) FROM Photos WHERE AlbumId = @p0", album));
        // A client that is not signed in is redirected to NotAuthor and deletes nothing.
        Assert.EndsWith("/Error/NotAuthor", await Post(Client(), $"/Archive/Delete/{photo}"));
        await Post(user, $"/Archive/Delete/{photo}");
        Assert.Equal("0", Sql("SELECT count(*) FROM Photos WHERE AlbumId = @p0", album));
        Assert.DoesNotContain(files, File.Exists);
        Assert.Equal("Smazaná fotografie", Event(photo));
    }

    [Fact]
    public async Task PrivatePhotoIsSeenByOwnerAndAdminUntilPublished()
    {
        HttpClient owner = await User("majitel"), other = await User("host"), admin = await User("admin", true);
        var (photo, album) = await Photo(owner);
        async Task<(bool, string)> Sees(HttpClient client) =>
            ((await Get(client, $"/Archive/AlbumDetail/{album}")).Contains($"PhotoDetail/{photo}"), await Get(client, $"/Archive/PhotoDetail/{photo}"));
        var detail = (await Sees(owner)).Item2;
        // The author is shown from the FullName and UCO that User registers; the other values are
        // the photo's EXIF as the page formats them.
        Assert.All(new[] { "Jana majitel (4242)", "Canon EOS 5D", "1/125 s", ">400<", "50 mm", "f/2,8", "01.05.2013 10:20:30" }, value => Assert.Contains(value, detail));
        Assert.True((await Sees(admin)).Item1);
        Assert.Equal((false, "/Error/PhotoDetailPermissions"), await Sees(other));
        Assert.EndsWith("/Error/PhotoDetailPermissions", await Get(other, $"/Archive/Download/{photo}"));
        await Get(admin, $"/Archive/PublishPhoto/{photo}");
        Assert.True((await Sees(other)).Item1);
        await Get(admin, $"/Archive/UnpublishPhoto/{photo}");
        Assert.Equal((false, "/Error/PhotoDetailPermissions"), await Sees(other));
    }

    [Fact]
    public async Task OnlyTheOwnerCommentsWithinTheRules()
    {
        var owner = await User("komentator");
        var (photo, _) = await Photo(owner);
        var url = $"/Archive/CreateComment/{photo}";
        await Post(owner, url, "PhotoId", photo, "Summary", "Pěkné", "Content", "Hezké barvy");
        // The posted comment appears with the author's full name, followed by its text.
        Assert.Matches("Jana komentator.*\\s*<p>Hezké barvy", await Get(owner, $"/Archive/PhotoDetail/{photo}"));
        // An empty subject shows the form again with the required-field message.
        Assert.Contains("Zadejte předmět komentáře.", await Post(owner, url, "PhotoId", photo, "Summary", "", "Content", "x"));
        Assert.EndsWith("/Error/NotAuthor", await Post(await User("cizi"), url, "PhotoId", photo, "Summary", "Já", "Content", "x"));
    }

    [Fact]
    public async Task AdminCreatesEditsClosesOpensAndDeletesAnAlbum()
    {
        var (admin, course) = (await User("spravce2", true), Course());
        await Post(admin, $"/Album/Create?cid={course}", "CourseId", course, "Name", "Nové", "Year", "2016", "Active", "true");
        // The new album is found by the values posted, and it must be active.
        var album = Sql("SELECT AlbumId FROM Albums WHERE CourseId = @p0 AND Name = 'Nové' AND Year = '2016' AND Active", course);
        Assert.Equal("Vytvořen album", Event(album));
        Assert.Contains($"Album/Edit/{album}", await Get(admin, $"/Album/AdminCourseDetail?year=2016&courseId={course}"));
        await Post(admin, $"/Album/Edit/{album}", "AlbumId", album, "CourseId", course, "Name", "Jiné", "Year", "2016", "Active", "true");
        Assert.Equal("Jiné", Sql("SELECT Name FROM Albums WHERE AlbumId = @p0", album));
        foreach (var (action, state) in new[] { ("CloseAlbum", "0Zamčen album"), ("OpenAlbum", "1Odemčen album") })
        {
            await Get(admin, $"/Album/{action}/{album}");
            // Sql returns only the first column of the first row, so this joins the Active value
            // with the newest event, for example "0Zamčen album".
            Assert.Equal(state, Sql("SELECT Active FROM Albums WHERE AlbumId = @p0", album) + Event(album));
        }
        await Upload(admin, album, Jpeg);
        var files = Files(Sql("SELECT PhotoId FROM Photos WHERE AlbumId = @p0", album));
        await Post(admin, $"/Album/Delete/{album}");
        // Both counts are added in one query, so 0 means that the album and its photos are gone.
        Assert.Equal("0", Sql("SELECT (SELECT count(*) FROM Albums WHERE AlbumId = @p0) + (SELECT count(*) FROM Photos WHERE AlbumId = @p0)", album));
        Assert.DoesNotContain(files, File.Exists);
        Assert.Equal("Smazán album", Event(album));
    }

    /// <summary>
    /// A new cookie container gives each client its own session; automatic redirects are off, so
    /// that Read sees the Location header.
    /// </summary>
    static HttpClient Client() => new(new HttpClientHandler { CookieContainer = new(), AllowAutoRedirect = false })
    {
        BaseAddress = new Uri(Environment.GetEnvironmentVariable("SITE_URL"))
    };

    static async Task<string> Read(HttpResponseMessage response) =>
        response.Headers.Location?.ToString() ?? WebUtility.HtmlDecode(await response.Content.ReadAsStringAsync());

    static async Task<string> Get(HttpClient client, string url) => await Read(await client.GetAsync(url));

    // a byte[] value is the file
    static async Task<string> Post(HttpClient client, string url, params object[] pairs)
    {
        // Every POST first takes a token from the login form's hidden field; it is valid only with
        // the anti-forgery cookie in the same client's jar.
        var token = Regex.Match(await client.GetStringAsync("/Account/Login"), "Token\" type=\"hidden\" value=\"([^\"]+)").Groups[1].Value;
        var form = new MultipartFormDataContent { { new StringContent(token), "__RequestVerificationToken" } };
        for (var i = 0; i < pairs.Length; i += 2)
        {
            // A byte[] is always sent as the field "file" named photo.jpg, whatever its key is.
            if (pairs[i + 1] is byte[] file)
            {
                form.Add(new ByteArrayContent(file), "file", "photo.jpg");
            }
            else
            {
                form.Add(new StringContent((string)pairs[i + 1]), (string)pairs[i]);
            }
        }
        return await Read(await client.PostAsync(url, form));
    }

    static async Task<HttpClient> User(string name, bool admin = false)
    {
        var client = Client();
        // Every account gets the password "heslo", the full name "Jana " plus the name, and UCO
        // 4242, which the photo detail page later shows.
        await Post(client, "/Account/Register", "UserName", name, "Password", "heslo", "FullName", "Jana " + name, "UCO", "4242");
        if (admin)
        {
            // Admins are made by writing the role row directly, since the role provider refuses
            // AddUsersToRoles.
            Sql("INSERT INTO webpages_UsersInRoles SELECT UserId, 'admin' FROM UserProfiles WHERE UserName = @p0", name);
        }
        return client;
    }

    /// <summary>
    /// last_insert_rowid runs on the same connection, so it returns the new course's id as text.
    /// </summary>
    static string Course() => Sql("INSERT INTO Courses (CourseName) VALUES ('Kresba'); SELECT last_insert_rowid()");

    /// <summary>
    /// Without a course, a new one is made; the year defaults to 2013.
    /// </summary>
    static string Album(string course = null, string year = "2013", bool active = true) =>
        Sql("INSERT INTO Albums (Name, Year, CourseId, Active) VALUES ('Album', @p0, @p1, @p2); SELECT last_insert_rowid()", year, course ?? Course(), active);

    static Task<string> Upload(HttpClient client, string album, byte[] file, string name = "Fotka") =>
        Post(client, $"/Archive/Upload/{album}", "AlbumId", album, "Name", name, "file", file);

    static async Task<(string, string)> Photo(HttpClient client)
    {
        var album = Album();
        await Upload(client, album, Jpeg);
        return (Sql("SELECT PhotoId FROM Photos WHERE AlbumId = @p0", album), album);
    }

    /// <summary>
    /// Ordering by id descending makes Sql return the newest event for the identifier.
    /// </summary>
    static string Event(string identifier) => Sql("SELECT Type FROM CustomEvents WHERE identifier = @p0 ORDER BY CustomEventId DESC", identifier);

    static string[] Files(string photo)
    {
        // The relative path is CourseId/AlbumId/Year/FileName, the same under each of the three
        // size folders.
        var location = Sql("SELECT CourseId || '/' || AlbumId || '/' || Year || '/' || FileName FROM Photos JOIN Albums USING (AlbumId) WHERE PhotoId = @p0", photo);
        return new[] { "Original", "Display", "Thumbnail" }.Select(size => $"{Dir}/Content/Archive/{size}/{location}").ToArray();
    }

    // width and height from the start-of-frame segment
    static (int, int) Size(string path)
    {
        var bytes = File.ReadAllBytes(path);
        // Starts just after the two-byte start-of-image marker.
        var i = 2;
        while (bytes[i + 1] < 0xC0 || bytes[i + 1] > 0xC2)
        {
            // Each segment is a two-byte marker and then a big-endian length that counts itself; a
            // segment FF E0 00 10 at 2 has length 16, so the next one starts at 2 + 2 + 16 = 20.
            i += 2 + (bytes[i + 2] << 8 | bytes[i + 3]);
        }
        // After the marker and the length come one precision byte, the height at i+5 and the width
        // at i+7; they are returned as (width, height).
        return (bytes[i + 7] << 8 | bytes[i + 8], bytes[i + 5] << 8 | bytes[i + 6]);
    }

    static string Sql(string sql, params object[] values)
    {
        using var connection = new SqliteConnection($"Data Source={Dir}/App_Data/fifis.db");
        connection.Open();
        var command = connection.CreateCommand();
        command.CommandText = sql;
        for (var i = 0; i < values.Length; i++)
        {
            command.Parameters.AddWithValue("@p" + i, values[i]);
        }
        // Gives the first column of the first row as text, or null when the query returns no row.
        return command.ExecuteScalar()?.ToString();
    }
}
