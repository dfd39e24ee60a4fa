using System.Net;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Xunit;

// Drives the site that run.sh started (SITE_URL) and reads its database and files (SITE_DIR).
public class SiteTests
{
    static readonly string Dir = Environment.GetEnvironmentVariable("SITE_DIR")!;
    static readonly byte[] Jpeg = File.ReadAllBytes("photo.jpg"); // 1200x800, with EXIF

    [Fact]
    public async Task RegisterSignInAndOutWithRoles()
    {
        var (user, name) = await User();
        Assert.Contains("Přihlášen: " + name, await Page(user, "/"));
        Assert.Contains("/Account/Login", Location(await user.GetAsync("/Album")));
        Assert.Equal(HttpStatusCode.OK, (await (await User(true)).Client.GetAsync("/Album")).StatusCode);
        await Post(user, "/Account/LogOff", new(), from: "/");
        Assert.DoesNotContain("Přihlášen", await Page(user, "/"));
        var refused = await Post(user, "/Account/Login", new() { ["UserName"] = name, ["Password"] = "jiné" });
        Assert.Contains("heslo není správné", WebUtility.HtmlDecode(await refused.Content.ReadAsStringAsync()));
        await Post(user, "/Account/Login", new() { ["UserName"] = name, ["Password"] = "heslo" });
        Assert.Contains("Přihlášen: " + name, await Page(user, "/"));
    }

    [Fact]
    public async Task CoursesListTheirYearsAndAYearsAlbums()
    {
        string first = Course(), second = Course(), album = Album(first);
        Album(first, "2014");
        Album(second, "2015");
        var index = await Page(Client(), "/");
        foreach (var year in new[] { $"2013&courseId={first}", $"2014&courseId={first}", $"2015&courseId={second}" })
        {
            Assert.Contains("CourseDetail?year=" + year, index);
        }
        var detail = await Page(Client(), $"/Archive/CourseDetail?year=2013&courseId={first}");
        Assert.Single(Regex.Matches(detail, "AlbumDetail/"));
        Assert.Contains($"AlbumDetail/{album}", detail);
    }

    [Fact]
    public async Task UploadWritesThreeImagesAndRefusesWhatItMust()
    {
        var (user, _) = (await User());
        var album = Album();
        Assert.EndsWith($"/Archive/AlbumDetail/{album}", await Upload(user, album, Jpeg));
        var photo = Sql("SELECT max(PhotoId) FROM Photos WHERE AlbumId = @p0", album)!;
        var files = Files(photo);
        Assert.Equal(Jpeg, File.ReadAllBytes(files[0]));
        Assert.Equal((900, 600), Size(files[1]));
        Assert.Equal((263, 263), Size(files[2]));
        Assert.Equal("Nová fotografie", Sql("SELECT Type FROM CustomEvents WHERE identifier = @p0", photo));
        Assert.EndsWith("/Error/OnlyJpg", await Upload(user, album, "text"u8.ToArray()));
        Assert.EndsWith("/Error/FileTooBig", await Upload(user, album, new byte[5300000]));
        Assert.EndsWith("/Error/AlbumClosed", await Upload(user, Album(active: false), Jpeg));
        await Upload(user, album, Jpeg, "X");
        Assert.Equal("1", Sql("SELECT count(*) FROM Photos WHERE AlbumId = @p0", album));
    }

    [Fact]
    public async Task PhotoDetailShowsAuthorAndExif()
    {
        var (user, name) = await User();
        var photo = await Photo(user);
        var page = await Page(user, $"/Archive/PhotoDetail/{photo}");
        foreach (var value in new[] { $"Jana {name} (4242)", "Canon EOS 5D", "1/125 s", ">400<", "50 mm", "f/2,8", "01.05.2013 10:20:30" })
        {
            Assert.Contains(value, page);
        }
    }

    [Fact]
    public async Task PrivatePhotoIsSeenByOwnerAndAdminUntilPublished()
    {
        var (owner, _) = await User();
        var (other, _) = await User();
        var (admin, _) = await User(true);
        var photo = await Photo(owner);
        var album = Sql("SELECT AlbumId FROM Photos WHERE PhotoId = @p0", photo);
        async Task<(bool, bool)> Sees(HttpClient client) =>
            ((await Page(client, $"/Archive/AlbumDetail/{album}")).Contains($"PhotoDetail/{photo}"),
             (await client.GetAsync($"/Archive/PhotoDetail/{photo}")).StatusCode == HttpStatusCode.OK);
        Assert.Equal((true, true), await Sees(owner));
        Assert.Equal((true, true), await Sees(admin));
        Assert.Equal((false, false), await Sees(other));
        Assert.EndsWith("/Error/PhotoDetailPermissions", Location(await other.GetAsync($"/Archive/PhotoDetail/{photo}")));
        Assert.Contains("/Account/Login", Location(await other.GetAsync($"/Archive/PublishPhoto/{photo}")));
        await admin.GetAsync($"/Archive/PublishPhoto/{photo}");
        Assert.Equal((true, true), await Sees(other));
        await admin.GetAsync($"/Archive/UnpublishPhoto/{photo}");
        Assert.Equal((false, false), await Sees(other));
    }

    [Fact]
    public async Task OnlyTheOwnerCommentsWithinTheRules()
    {
        var (owner, name) = await User();
        var (other, _) = await User();
        var photo = await Photo(owner);
        var url = $"/Archive/CreateComment/{photo}";
        await Post(owner, url, new() { ["PhotoId"] = photo, ["Summary"] = "Pěkné", ["Content"] = "Hezké barvy" });
        Assert.Contains($"Jana {name}", await Page(owner, $"/Archive/PhotoDetail/{photo}"));
        Assert.Contains("Hezké barvy", await Page(owner, $"/Archive/PhotoDetail/{photo}"));
        var empty = await Post(owner, url, new() { ["PhotoId"] = photo, ["Summary"] = "", ["Content"] = "x" });
        Assert.Contains("Zadejte předmět komentáře.", WebUtility.HtmlDecode(await empty.Content.ReadAsStringAsync()));
        Assert.EndsWith("/Error/NotAuthor", Location(await Post(other, url, new() { ["PhotoId"] = photo, ["Summary"] = "Já", ["Content"] = "x" })));
        Assert.Equal("1", Sql("SELECT count(*) FROM Comments WHERE PhotoId = @p0", photo));
    }

    [Fact]
    public async Task DownloadReturnsTheOriginal()
    {
        var (user, _) = await User();
        Assert.Equal(Jpeg, await user.GetByteArrayAsync($"/Archive/Download/{await Photo(user)}"));
    }

    [Fact]
    public async Task DeletePhotoRemovesRowFilesAndLogs()
    {
        var (user, _) = await User();
        var photo = await Photo(user);
        var files = Files(photo);
        await Post(user, $"/Archive/Delete/{photo}", new());
        Assert.Null(Sql("SELECT PhotoId FROM Photos WHERE PhotoId = @p0", photo));
        Assert.DoesNotContain(files, File.Exists);
        Assert.Equal("Smazaná fotografie", Sql("SELECT Type FROM CustomEvents WHERE identifier = @p0 ORDER BY CustomEventId DESC", photo));
    }

    [Fact]
    public async Task AdminCreatesEditsClosesAndOpensAnAlbum()
    {
        var (admin, _) = await User(true);
        var course = Course();
        await Post(admin, $"/Album/Create?cid={course}", new() { ["CourseId"] = course, ["Name"] = "Nové", ["Year"] = "2016", ["Active"] = "true" });
        var album = Sql("SELECT AlbumId FROM Albums WHERE CourseId = @p0 AND Name = 'Nové' AND Year = '2016' AND Active", course)!;
        Assert.Equal("Vytvořen album", Sql("SELECT Type FROM CustomEvents WHERE identifier = @p0", album));
        Assert.Contains($"Album/Edit/{album}", await Page(admin, $"/Album/AdminCourseDetail?year=2016&courseId={course}"));
        await Post(admin, $"/Album/Edit/{album}", new() { ["AlbumId"] = album, ["CourseId"] = course, ["Name"] = "Jiné", ["Year"] = "2016", ["Active"] = "true" });
        Assert.Equal("Jiné", Sql("SELECT Name FROM Albums WHERE AlbumId = @p0", album));
        foreach (var (action, active, type) in new[] { ("CloseAlbum", "0", "Zamčen album"), ("OpenAlbum", "1", "Odemčen album") })
        {
            await admin.GetAsync($"/Album/{action}/{album}");
            Assert.Equal(active, Sql("SELECT Active FROM Albums WHERE AlbumId = @p0", album));
            Assert.Equal(type, Sql("SELECT Type FROM CustomEvents WHERE identifier = @p0 ORDER BY CustomEventId DESC", album));
        }
    }

    [Fact]
    public async Task DeleteAlbumRemovesItsPhotosAndFiles()
    {
        var (admin, _) = await User(true);
        var photo = await Photo(admin);
        var album = Sql("SELECT AlbumId FROM Photos WHERE PhotoId = @p0", photo);
        var files = Files(photo);
        await Post(admin, $"/Album/Delete/{album}", new());
        Assert.Null(Sql("SELECT AlbumId FROM Albums WHERE AlbumId = @p0", album));
        Assert.Null(Sql("SELECT PhotoId FROM Photos WHERE AlbumId = @p0", album));
        Assert.DoesNotContain(files, File.Exists);
        Assert.Equal("Smazán album", Sql("SELECT Type FROM CustomEvents WHERE identifier = @p0 ORDER BY CustomEventId DESC", album));
    }

    static HttpClient Client() => new(new HttpClientHandler { CookieContainer = new(), AllowAutoRedirect = false })
    {
        BaseAddress = new Uri(Environment.GetEnvironmentVariable("SITE_URL")!)
    };

    static async Task<string> Page(HttpClient client, string url) => WebUtility.HtmlDecode(await client.GetStringAsync(url));

    static string Location(HttpResponseMessage response) => response.Headers.Location!.ToString();

    // sends the form of the page at `from` (url unless given) to url, with its anti-forgery token
    static async Task<HttpResponseMessage> Post(HttpClient client, string url, Dictionary<string, string> fields, byte[]? file = null, string? from = null)
    {
        var page = await client.GetStringAsync(from ?? url);
        fields["__RequestVerificationToken"] = Regex.Matches(page, "__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)").Last().Groups[1].Value;
        if (file == null)
        {
            return await client.PostAsync(url, new FormUrlEncodedContent(fields));
        }
        var form = new MultipartFormDataContent();
        foreach (var field in fields)
        {
            form.Add(new StringContent(field.Value), field.Key);
        }
        form.Add(new ByteArrayContent(file), "file", "photo.jpg");
        return await client.PostAsync(url, form);
    }

    static async Task<(HttpClient Client, string Name)> User(bool admin = false)
    {
        var client = Client();
        var name = "u" + Guid.NewGuid().ToString("N")[..8];
        await Post(client, "/Account/Register", new() { ["UserName"] = name, ["Password"] = "heslo", ["FullName"] = "Jana " + name, ["UCO"] = "4242" });
        if (admin)
        {
            Sql("INSERT INTO webpages_UsersInRoles SELECT UserId, 'admin' FROM UserProfiles WHERE UserName = @p0", name);
        }
        return (client, name);
    }

    static string Course() => Sql("INSERT INTO Courses (CourseCode, CourseName) VALUES ('VV', 'Kresba'); SELECT last_insert_rowid()")!;

    static string Album(string? course = null, string year = "2013", bool active = true) =>
        Sql("INSERT INTO Albums (Name, Year, CourseId, Active) VALUES ('Album', @p0, @p1, @p2); SELECT last_insert_rowid()", year, course ?? Course(), active)!;

    static async Task<string> Upload(HttpClient client, string album, byte[] file, string name = "Fotka") =>
        Location(await Post(client, $"/Archive/Upload/{album}", new() { ["AlbumId"] = album, ["Name"] = name }, file));

    static async Task<string> Photo(HttpClient client)
    {
        var album = Album();
        await Upload(client, album, Jpeg);
        return Sql("SELECT PhotoId FROM Photos WHERE AlbumId = @p0", album)!;
    }

    // original, display and thumbnail
    static string[] Files(string photo)
    {
        var location = Sql("SELECT CourseId || '/' || AlbumId || '/' || Year || '/' || FileName FROM Photos JOIN Albums USING (AlbumId) WHERE PhotoId = @p0", photo);
        return new[] { "Original", "Display", "Thumbnail" }.Select(size => $"{Dir}/Content/Archive/{size}/{location}").ToArray();
    }

    // width and height from the JPEG's start-of-frame segment
    static (int, int) Size(string path)
    {
        var bytes = File.ReadAllBytes(path);
        var i = 2;
        while (bytes[i + 1] < 0xC0 || bytes[i + 1] > 0xC2)
        {
            i += 2 + (bytes[i + 2] << 8 | bytes[i + 3]);
        }
        return (bytes[i + 7] << 8 | bytes[i + 8], bytes[i + 5] << 8 | bytes[i + 6]);
    }

    static string? Sql(string sql, params object[] values)
    {
        using var connection = new SqliteConnection($"Data Source={Dir}/App_Data/fifis.db");
        connection.Open();
        var command = connection.CreateCommand();
        command.CommandText = sql;
        for (var i = 0; i < values.Length; i++)
        {
            command.Parameters.AddWithValue("@p" + i, values[i]);
        }
        return command.ExecuteScalar()?.ToString();
    }
}
