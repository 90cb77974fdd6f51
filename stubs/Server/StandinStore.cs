// Stand-in for the game's servers (account API, game API, sync websocket, fixed hosts): the in-memory state.
// Premium codes and gift cards are purchases: none exist until in-process code calls AddPremiumCode / AddGiftCard.
using System.Security.Cryptography;
using System.Text;

public sealed class StandinStore
{
    public sealed record Account(int ID, string Pseudo, string Email, string Password, DateTime RegisterDate) // Password: SHA-256 hex, as sent
    {
        public bool Premium { get; internal set; }
    }

    public sealed record ScoreRow(int ID, int UserID, string Level, string Pseudo, int Score, int Stars);

    readonly object _gate = new();
    readonly List<Account> _users = new();
    readonly Dictionary<string, int> _tokens = new();
    readonly List<ScoreRow> _scores = new();
    readonly Dictionary<int, string> _prefs = new();
    readonly Dictionary<string, bool> _premiumCodes = new(); // code -> used
    readonly Dictionary<string, (string Kind, int Coins, bool Used)> _giftCards = new();
    string _report;

    public void AddPremiumCode(string code) { lock (_gate) _premiumCodes[code] = false; }
    public void AddGiftCard(string code, string kind, int coins) { lock (_gate) _giftCards[code] = (kind, coins, false); }
    public Account FindUser(string pseudo) { lock (_gate) return _users.FirstOrDefault(u => Eq(u.Pseudo, pseudo)); }
    public Account FindUser(int id) { lock (_gate) return _users.FirstOrDefault(u => u.ID == id); }
    public ScoreRow[] Scores { get { lock (_gate) return _scores.ToArray(); } }
    /// <summary>The prefs JSON held for a user (from the socket's init:/update:), or null.</summary>
    public string GetPrefs(int userId) { lock (_gate) return _prefs.GetValueOrDefault(userId); }
    public void SetPrefs(int userId, string prefs) { lock (_gate) _prefs[userId] = prefs; }
    /// <summary>The user a token was issued to (by register or auth), or null.</summary>
    public int? UserOfToken(string token) { lock (_gate) return token != null && _tokens.TryGetValue(token, out var id) ? id : null; }
    public string LastCorruptionReport { get { lock (_gate) return _report; } internal set { lock (_gate) _report = value; } }

    static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    /// <summary>A new token, or null when the pseudo or email is taken.</summary>
    internal string Register(string pseudo, string email, string password, DateTime date)
    {
        lock (_gate)
        {
            if (_users.Any(u => Eq(u.Pseudo, pseudo) || Eq(u.Email, email))) return null;
            _users.Add(new Account(_users.Count + 1, pseudo, email, password, date));
            return NewToken(_users.Count);
        }
    }

    /// <summary>A new token when login (pseudo or email) and password hash match, else null.</summary>
    internal string Auth(string login, string passwordHash)
    {
        lock (_gate)
        {
            var u = _users.FirstOrDefault(u => Eq(u.Pseudo, login) && u.Password == passwordHash);
            return u == null ? null : NewToken(u.ID);
        }
    }

    string NewToken(int id)
    {
        string t;
        do t = new string(RandomNumberGenerator.GetItems<char>("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789", 50));
        while (_tokens.ContainsKey(t));
        _tokens[t] = id;
        return t;
    }

    internal void InsertScore(Account u, string level, int score, int stars)
    {
        lock (_gate) _scores.Add(new ScoreRow(_scores.Count + 1, u.ID, level, u.Pseudo, score, stars));
    }

    internal string EnablePremium(Account u, string code)
    {
        lock (_gate)
        {
            if (code == null || !_premiumCodes.TryGetValue(code, out var used) || used) return "Code doesn't exist";
            if (u.Premium) return "Already premium !";
            _premiumCodes[code] = u.Premium = true;
            return "Premium activated";
        }
    }

    /// <summary>Marks the card used and gives its kind and coins, or gives the refusal text.</summary>
    internal (string Kind, int Coins, string Refusal) UseGiftCard(string code)
    {
        lock (_gate)
        {
            if (code == null || !_giftCards.TryGetValue(code, out var g)) return (null, 0, "Code doesn't exist");
            if (g.Used) return (null, 0, "Code already used");
            _giftCards[code] = g with { Used = true };
            return (g.Kind, g.Coins, null);
        }
    }

    /// <summary>Lowercase hex SHA-256 of the UTF-8 text, as the client's Auth.ComputeSha256Hash.</summary>
    public static string Sha256(string raw)
    {
        var sb = new StringBuilder();
        foreach (var b in SHA256.HashData(Encoding.UTF8.GetBytes(raw))) sb.Append(b.ToString("x2"));
        return sb.ToString();
    }
}
