// Stand-in for the backend's accounts, sessions, subscriptions, devices, payments and VPN configs,
// held in memory for one run of the stub. Billing is a plain stand-in: nothing marks an account paid.
using System.Security.Cryptography;
using JalbeRel.Contracts.Auth;
using JalbeRel.Contracts.Devices;
using JalbeRel.Contracts.Payments;
using JalbeRel.Contracts.Subscription;
using JalbeRel.Contracts.User;
using JalbeRel.Contracts.Vpn;

namespace JalbeRel.Stubs.Api;

public sealed class StubState
{
    public const int DeviceLimit = 3;
    private const string Transport = "amneziawg";
    private const string Endpoint = "vpn.tunnel-service.example:51820";
    private static readonly Dictionary<string, int> PlanPricesRub = new(StringComparer.OrdinalIgnoreCase) { ["monthly"] = 199 };

    private readonly object _gate = new();
    private readonly bool _newAccountsVerified;
    private readonly Dictionary<string, Account> _accounts = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, Session> _sessionsByAccessToken = new(StringComparer.Ordinal);
    private readonly Dictionary<string, Session> _sessionsByRefreshToken = new(StringComparer.Ordinal);
    private readonly HashSet<string> _retiredRefreshTokens = new(StringComparer.Ordinal);
    private readonly byte[] _serverPrivateKey = RandomNumberGenerator.GetBytes(32);
    private readonly int[] _junk = [4, 40, 70, RandomNumberGenerator.GetInt32(15, 150), RandomNumberGenerator.GetInt32(15, 150)];
    private readonly string[] _headers = Enumerable.Range(0, 4).Select(_ => ((uint)RandomNumberGenerator.GetInt32(5, int.MaxValue)).ToString()).ToArray();
    private long _lastAccountId;
    private long _lastDeviceId;

    public StubState(bool newAccountsVerified = true) => _newAccountsVerified = newAccountsVerified;

    public sealed class Account(long id, string email, byte[] salt, byte[] passwordHash, bool emailVerified)
    {
        public long Id { get; } = id;
        public string Email { get; } = email;
        public byte[] Salt { get; } = salt;
        public byte[] PasswordHash { get; } = passwordHash;
        public bool EmailVerified { get; } = emailVerified;
        public string? PlanType { get; set; }
        public DateTimeOffset? StartsAt { get; set; }
        public DateTimeOffset? EndsAt { get; set; }
        public List<Device> Devices { get; } = new();
    }

    public sealed record Device(long Id, string Uuid, byte[] PrivateKey, byte[] PresharedKey)
    {
        public string? Name { get; set; }
        public string? Platform { get; set; }
        public string? AppVersion { get; set; }
        public DateTimeOffset LastSeenAt { get; set; }
    }

    private sealed record Session(Account Account, string AccessToken, string RefreshToken);

    public LoginResponseDto Register(string email, string password)
    {
        if (string.IsNullOrWhiteSpace(email) || !email.Contains('@') || string.IsNullOrWhiteSpace(password))
            throw new StubApiException(422, "A valid email and a password are required.", "VALIDATION_ERROR");
        lock (_gate)
        {
            if (_accounts.ContainsKey(email))
                throw new StubApiException(409, "User with this email already exists.", "EMAIL_TAKEN");
            var salt = RandomNumberGenerator.GetBytes(16);
            var account = new Account(++_lastAccountId, email.Trim(), salt, HashPassword(password, salt), _newAccountsVerified);
            _accounts[email] = account;
            return Issue(account);
        }
    }

    public LoginResponseDto Login(string email, string password)
    {
        lock (_gate)
        {
            if (!_accounts.TryGetValue(email ?? string.Empty, out var account) ||
                !CryptographicOperations.FixedTimeEquals(account.PasswordHash, HashPassword(password ?? string.Empty, account.Salt)))
                throw new StubApiException(401, "Invalid credentials", "INVALID_CREDENTIALS");
            return Issue(account);
        }
    }

    /// <summary>
    /// Rotates the pair: the old refresh token is retired. An unknown token gets 401, a retired one
    /// (rotated or logged out) 422 REFRESH_TOKEN_INVALID.
    /// </summary>
    public RefreshResponseDto Refresh(string? refreshToken)
    {
        lock (_gate)
        {
            if (refreshToken is not null && _retiredRefreshTokens.Contains(refreshToken))
                throw new StubApiException(422, "Refresh token is no longer valid.", "REFRESH_TOKEN_INVALID");
            if (refreshToken is null || !_sessionsByRefreshToken.TryGetValue(refreshToken, out var session))
                throw new StubApiException(401, "Unknown refresh token.", "UNAUTHORIZED");
            Revoke(session);
            var issued = Issue(session.Account);
            return new RefreshResponseDto(issued.AccessToken, issued.RefreshToken, issued.User);
        }
    }

    public void Logout(string? authorizationHeader)
    {
        lock (_gate)
        {
            Revoke(FindSession(authorizationHeader));
        }
    }

    public Account Authenticate(string? authorizationHeader)
    {
        lock (_gate)
        {
            return FindSession(authorizationHeader).Account;
        }
    }

    public static MeResponseDto Me(Account account) => new(account.Id, account.Email, account.EmailVerified, null);

    public SubscriptionResponseDto Subscription(Account account)
    {
        lock (_gate)
        {
            return ToDto(account);
        }
    }

    public TrialActivateResponseDto ActivateTrial(Account account)
    {
        lock (_gate)
        {
            if (account.PlanType is not null)
                throw new StubApiException(422, "Trial has already been used.", "TRIAL_ALREADY_USED");
            account.PlanType = "trial";
            account.StartsAt = DateTimeOffset.UtcNow;
            account.EndsAt = account.StartsAt.Value.AddDays(7);
            return new TrialActivateResponseDto(ToDto(account));
        }
    }

    public DevicesResponseDto Devices(Account account)
    {
        lock (_gate)
        {
            return new DevicesResponseDto(account.Devices.Select(ToDto).ToArray());
        }
    }

    /// <summary>
    /// A known uuid is updated; a new one is refused once the account has DeviceLimit devices.
    /// </summary>
    public RegisterDeviceResponseDto RegisterDevice(Account account, RegisterDeviceRequestDto request)
    {
        if (string.IsNullOrWhiteSpace(request.DeviceUuid))
            throw new StubApiException(422, "device_uuid is required.", "VALIDATION_ERROR");
        lock (_gate)
        {
            var device = account.Devices.FirstOrDefault(known => known.Uuid == request.DeviceUuid);
            if (device is null)
            {
                if (account.Devices.Count >= DeviceLimit)
                    throw new StubApiException(422, "Device limit reached.", "DEVICE_LIMIT_REACHED");
                device = new Device(++_lastDeviceId, request.DeviceUuid, NewPrivateKey(), RandomNumberGenerator.GetBytes(32));
                account.Devices.Add(device);
            }

            device.Name = request.DeviceName;
            device.Platform = request.Platform;
            device.AppVersion = request.AppVersion;
            device.LastSeenAt = DateTimeOffset.UtcNow;
            return new RegisterDeviceResponseDto(ToDto(device), LimitReached: false);
        }
    }

    public void RemoveDevice(Account account, long deviceId)
    {
        lock (_gate)
        {
            if (account.Devices.RemoveAll(device => device.Id == deviceId) == 0)
                throw new StubApiException(404, "Device not found.", "DEVICE_NOT_FOUND");
        }
    }

    public static CreatePaymentLinkResponseDto CreatePaymentLink(Account account, string? planCode)
    {
        if (planCode is null || !PlanPricesRub.TryGetValue(planCode, out var price))
            throw new StubApiException(422, "Unknown plan.", "PLAN_NOT_FOUND");
        var reference = $"jr-{account.Id}-{Guid.NewGuid():N}";
        return new CreatePaymentLinkResponseDto(
            CheckoutUrl: $"https://pay.tunnel-service.example/checkout/{reference}?plan={Uri.EscapeDataString(planCode)}&amount={price}&currency=RUB",
            TonconnectUrl: $"https://pay.tunnel-service.example/tonconnect/{reference}?plan={Uri.EscapeDataString(planCode)}",
            Provider: "stub",
            Reference: reference);
    }

    public VpnConfigResponseDto VpnConfig(Account account, string? deviceUuid, string? transport)
    {
        if (!string.Equals(transport, Transport, StringComparison.OrdinalIgnoreCase))
            throw new StubApiException(422, "Transport is not supported.", "UNSUPPORTED_TRANSPORT");
        lock (_gate)
        {
            var subscription = ToDto(account);
            if (!subscription.VpnAccess)
                throw new StubApiException(403, "Subscription is not active.", "SUBSCRIPTION_INACTIVE");
            var device = account.Devices.FirstOrDefault(known => known.Uuid == deviceUuid)
                ?? throw new StubApiException(404, "Device is not registered to this account.", "DEVICE_NOT_FOUND");

            const string label = "JalbeRel stub";
            var publicKey = Convert.ToBase64String(X25519.PublicKey(device.PrivateKey));
            var config = new VpnConfigInnerDto(
                Format: Transport,
                Remark: label,
                RawUri: $"awg://{Uri.EscapeDataString(publicKey)}@{Endpoint}#{Uri.EscapeDataString(label)}",
                PrivateKey: Convert.ToBase64String(device.PrivateKey),
                PublicKey: publicKey,
                PresharedKey: Convert.ToBase64String(device.PresharedKey),
                Endpoint: Endpoint,
                Address: [$"10.8.{device.Id / 250}.{device.Id % 250 + 2}/32"],
                Dns: ["1.1.1.1", "1.0.0.1"],
                AllowedIps: ["0.0.0.0/0", "::/0"],
                PersistentKeepalive: 25,
                ServerPublicKey: Convert.ToBase64String(X25519.PublicKey(_serverPrivateKey)),
                Jc: _junk[0], Jmin: _junk[1], Jmax: _junk[2], S1: _junk[3], S2: _junk[4], S3: null, S4: null,
                H1: _headers[0], H2: _headers[1], H3: _headers[2], H4: _headers[3]);
            return new VpnConfigResponseDto(
                new VpnProfileDto(Transport, label),
                new VpnServerDto(),
                new VpnClientDto(device.Uuid, Transport, "udp"),
                config,
                subscription.EndsAt!);
        }
    }

    private LoginResponseDto Issue(Account account)
    {
        var session = new Session(account, NewToken(), NewToken());
        _sessionsByAccessToken[session.AccessToken] = session;
        _sessionsByRefreshToken[session.RefreshToken] = session;
        return new LoginResponseDto(session.AccessToken, session.RefreshToken, Me(account));
    }

    private void Revoke(Session session)
    {
        _sessionsByAccessToken.Remove(session.AccessToken);
        _sessionsByRefreshToken.Remove(session.RefreshToken);
        _retiredRefreshTokens.Add(session.RefreshToken);
    }

    private Session FindSession(string? authorizationHeader)
    {
        const string scheme = "Bearer ";
        if (authorizationHeader is not null && authorizationHeader.StartsWith(scheme, StringComparison.OrdinalIgnoreCase) &&
            _sessionsByAccessToken.TryGetValue(authorizationHeader[scheme.Length..].Trim(), out var session))
            return session;
        throw new StubApiException(401, "Unauthorized", "UNAUTHORIZED");
    }

    /// <summary>
    /// No plan: "inactive". A plan past its end: "expired". Only an active plan gives VPN access.
    /// </summary>
    private static SubscriptionResponseDto ToDto(Account account)
    {
        var active = account.EndsAt > DateTimeOffset.UtcNow;
        var status = account.PlanType is null ? "inactive" : active ? "active" : "expired";
        return new SubscriptionResponseDto(account.PlanType, status, account.StartsAt?.ToString("O"), account.EndsAt?.ToString("O"), active);
    }

    private static DeviceDto ToDto(Device device) =>
        new(device.Id, device.Uuid, device.Name, device.Platform, device.AppVersion, device.LastSeenAt.ToString("O"), IsActive: true);

    private static byte[] HashPassword(string password, byte[] salt) =>
        Rfc2898DeriveBytes.Pbkdf2(password, salt, 10_000, HashAlgorithmName.SHA256, 32);

    private static string NewToken() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));

    private static byte[] NewPrivateKey()
    {
        var key = RandomNumberGenerator.GetBytes(32);
        key[0] &= 248;
        key[31] = (byte)((key[31] & 127) | 64);
        return key;
    }
}
