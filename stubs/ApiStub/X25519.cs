// Part of the backend API stand-in: derives the WireGuard/AmneziaWG public key that belongs to a
// private key (X25519 scalar multiplication of the base point, RFC 7748).
using System.Numerics;

namespace JalbeRel.Stubs.Api;

public static class X25519
{
    private static readonly BigInteger P = BigInteger.Pow(2, 255) - 19;

    public static byte[] PublicKey(byte[] privateKey)
    {
        var scalar = (byte[])privateKey.Clone();
        scalar[0] &= 248;
        scalar[31] = (byte)((scalar[31] & 127) | 64);
        var k = new BigInteger(scalar, isUnsigned: true);

        BigInteger x1 = 9, x2 = 1, z2 = 0, x3 = 9, z3 = 1;
        var swap = 0;
        for (var t = 254; t >= 0; t--)
        {
            var bit = (int)((k >> t) & 1);
            swap ^= bit;
            if (swap == 1)
            {
                (x2, x3) = (x3, x2);
                (z2, z3) = (z3, z2);
            }

            swap = bit;
            var a = Mod(x2 + z2);
            var aa = Mod(a * a);
            var b = Mod(x2 - z2);
            var bb = Mod(b * b);
            var e = Mod(aa - bb);
            var da = Mod(Mod(x3 - z3) * a);
            var cb = Mod(Mod(x3 + z3) * b);
            x3 = Mod((da + cb) * (da + cb));
            z3 = Mod(x1 * Mod((da - cb) * (da - cb)));
            x2 = Mod(aa * bb);
            z2 = Mod(e * (aa + 121665 * e));
        }

        if (swap == 1)
        {
            (x2, z2) = (x3, z3);
        }

        var result = Mod(x2 * BigInteger.ModPow(z2, P - 2, P)).ToByteArray(isUnsigned: true);
        Array.Resize(ref result, 32);
        return result;
    }

    private static BigInteger Mod(BigInteger value)
    {
        var remainder = value % P;
        return remainder.Sign < 0 ? remainder + P : remainder;
    }
}
