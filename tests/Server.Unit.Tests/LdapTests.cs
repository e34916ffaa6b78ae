/*
 * Runs the LDAP address book and the LDAP login against a real slapd process. SlapdFixture builds
 * a throwaway configuration and database in a temporary folder, loads two inetOrgPerson entries
 * with slapadd, and starts slapd on a loopback port, returning once it accepts connections. xUnit
 * creates the fixture once for LdapTests and disposes it after the class, which kills the server
 * and deletes the folder. The tests point OzAddressBook_LDAP and OzAuthenticationProviderLDAP at
 * the fixture's Server address.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

/// <summary>
/// Debian's slapd (packages slapd, ldap-utils) on a free 127.0.0.1 port, in a folder of its own,
/// holding two people under ou=people,dc=example,dc=org: alice and bob (password "bobpw").
/// </summary>
public sealed class SlapdFixture : IDisposable
{
    public string Server { get; }
    private readonly Process _slapd;
    private readonly string _dir;

    public SlapdFixture()
    {
        _dir = Path.Combine(Path.GetTempPath(), "oz-slapd-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(_dir, "db"));
        string conf = Path.Combine(_dir, "slapd.conf");
        // The configuration puts the mdb database and the pid file inside the fixture's own
        // folder, so the server writes nothing outside it.
        File.WriteAllText(conf, string.Join("\n",
            "include /etc/ldap/schema/core.schema", "include /etc/ldap/schema/cosine.schema",
            "include /etc/ldap/schema/inetorgperson.schema", "include /etc/ldap/schema/nis.schema",
            "modulepath /usr/lib/ldap", "moduleload back_mdb", "pidfile " + _dir + "/slapd.pid",
            "database mdb", "suffix \"dc=example,dc=org\"", "rootdn \"cn=admin,dc=example,dc=org\"",
            "rootpw secret", "directory " + _dir + "/db", ""));
        string ldif = Path.Combine(_dir, "data.ldif");
        // Entries come parent first: the base, then ou=people, then the two people. Each entry
        // ends with an empty string, which becomes the blank line that separates LDIF entries.
        File.WriteAllText(ldif, string.Join("\n",
            "dn: dc=example,dc=org", "objectClass: dcObject", "objectClass: organization", "o: Example", "dc: example", "",
            "dn: ou=people,dc=example,dc=org", "objectClass: organizationalUnit", "ou: people", "",
            "dn: uid=alice,ou=people,dc=example,dc=org", "objectClass: inetOrgPerson", "uid: alice", "cn: Alice", "sn: A",
            "telephoneNumber: +36201111111", "mail: alice@example.org", "userPassword: alicepw", "",
            "dn: uid=bob,ou=people,dc=example,dc=org", "objectClass: inetOrgPerson", "uid: bob", "cn: Bob", "sn: B",
            "telephoneNumber: +36202222222", "mail: bob@example.org", "userPassword: bobpw", ""));
        // slapadd writes the entries straight into the database files before the server starts, so
        // no bind is needed to seed it.
        Run("/usr/sbin/slapadd", "-f " + conf + " -l " + ldif);

        // Port 0 lets the OS pick a port, which is released at once for slapd to take.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Server = "127.0.0.1:" + port;
        // -d keeps slapd in the foreground, so this Process is the server itself and Kill stops
        // it. -h makes it listen only on the chosen address.
        _slapd = Process.Start(new ProcessStartInfo("/usr/sbin/slapd", "-d 0 -f " + conf + " -h ldap://" + Server + "/") { RedirectStandardError = true, RedirectStandardOutput = true });
        // Tries to connect up to 300 times with 100 ms between tries, about 30 seconds in all, and
        // returns from the constructor on the first success.
        for (int i = 0; i < 300; i++)
        {
            try { using var client = new TcpClient("127.0.0.1", port); return; }
            catch (SocketException) { Thread.Sleep(100); }
        }
        throw new Exception("slapd did not start");
    }

    /// <summary>
    /// Runs a tool to completion and fails with the tool's error output if it exits non-zero.
    /// </summary>
    private static void Run(string file, string args)
    {
        using var p = Process.Start(new ProcessStartInfo(file, args) { RedirectStandardError = true, RedirectStandardOutput = true });
        p.WaitForExit();
        Assert.True(p.ExitCode == 0, file + ": " + p.StandardError.ReadToEnd());
    }

    public void Dispose()
    {
        // Failures are swallowed, so a server that already exited or a folder that cannot be
        // removed does not fail the run.
        try { _slapd.Kill(); _slapd.WaitForExit(); } catch { }
        try { Directory.Delete(_dir, true); } catch { }
    }
}

// The LDAP address book and the LDAP login (013) against slapd.
[Collection("Connection manager")]
public class LdapTests : IClassFixture<SlapdFixture>
{
    private readonly SlapdFixture _ldap;

    public LdapTests(SlapdFixture ldap)
    {
        _ldap = ldap;
        new Loader_AddressBookWindows().CreateTypes(null); // what the program's start does: the provider takes over
    }

    [Fact]
    public void LdapAddressBookListsThePeopleOfTheServer()
    {
        var book = new OzAddressBook_LDAP
        {
            Name = "Directory",
            LDAPserver = _ldap.Server,
            SearchDN = "ou=people,dc=example,dc=org",
            WindowsSecureAuthentication = false,
            Mapping = new OzAddressBook_LDAP_Mapping { MappingName = "cn", PhoneNumber = "telephoneNumber", Email = "mail" },
        };
        // The loop below waits up to about 30 seconds for both entries to appear before comparing.
        book.Import();

        for (int i = 0; i < 300 && book.Select().Query().Count() < 2; i++) Thread.Sleep(100);
        // The mapping turns cn, telephoneNumber and mail into each contact's name, phone and
        // email. The strings are sorted so the order the server returns them in does not matter.
        Assert.Equal(new[] { "Alice +36201111111 alice@example.org", "Bob +36202222222 bob@example.org" },
            book.Select().Query().Select(c => c.Name + " " + c.PhoneNumber + " " + c.Email).OrderBy(s => s));
    }

    /// <summary>
    /// Logs in against the people container, matching the user by uid. set may change the provider
    /// before the attempt, as the group and unreachable-server cases do.
    /// </summary>
    private OzAuthenticationResult Login(string user, string password, Action<OzAuthenticationProviderLDAP> set = null)
    {
        var provider = new OzAuthenticationProviderLDAP { LDAPserver = _ldap.Server, Container = "ou=people,dc=example,dc=org", LoginFieldName = "uid" };
        set?.Invoke(provider);
        return provider.Authenticate(new OzAuthenticationRequest { Username = user, Password = password });
    }

    [Fact]
    public void BobLogsInWithHisLdapPassword()
    {
        Assert.Equal(OzAuthenticationStatus.UserSuccessfullyLoggedIn, Login("bob", "bobpw").Status);
    }

    [Fact]
    public void WrongPasswordUnknownUserAndUnreachableServerAreRefused()
    {
        Assert.Equal(OzAuthenticationStatus.UserLogonFailed, Login("bob", "alicepw").Status);
        Assert.Equal(OzAuthenticationStatus.UserLogonFailed, Login("bob", "").Status);
        Assert.Equal(OzAuthenticationStatus.UserLogonFailed, Login("carol", "bobpw").Status);
        // Nothing listens on port 1 on loopback, and that connection failure must also end in
        // UserLogonFailed.
        Assert.Equal(OzAuthenticationStatus.UserLogonFailed, Login("bob", "bobpw", p => p.LDAPserver = "127.0.0.1:1").Status);
    }

    [Fact]
    public void WithGroupMembershipRequiredOnlyMembersOfTheContainersGroupLogIn()
    {
        // The people's container is no group: bob's entry lies in it, which the last check accepts.
        Assert.Equal(OzAuthenticationStatus.UserSuccessfullyLoggedIn, Login("bob", "bobpw", p => p.RequireGroupMembership = true).Status);
        // A container bob is neither a member nor a child of.
        Assert.Equal(OzAuthenticationStatus.UserLogonFailed, Login("bob", "bobpw", p => { p.RequireGroupMembership = true; p.Container = "dc=example,dc=org"; }).Status);
    }
}
