// Stand-in for NetSparkleUpdater's Ed25519Checker (no registry here serves the library):
// verifies the appcast's Ed25519 signature with BouncyCastle.
using System;
using System.IO;
using NetSparkleUpdater.Enums;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;

namespace NetSparkleUpdater.SignatureVerifiers;

public class Ed25519Checker
{
    readonly string _publicKey;
    readonly string _publicKeyFile;

    // Strict is the only mode here: every appcast is verified.
    public Ed25519Checker(SecurityMode mode, string publicKey, string publicKeyFile)
    {
        _publicKey = publicKey;
        _publicKeyFile = publicKeyFile;
    }

    // signature: base64 of the Ed25519 signature of data; the key is base64 of its 32 raw bytes,
    // given or else read from publicKeyFile beside the program.
    internal bool VerifySignature(string signature, byte[] data)
    {
        string key = _publicKey ?? File.ReadAllText(Path.Combine(AppContext.BaseDirectory, _publicKeyFile));
        var verifier = new Ed25519Signer();
        verifier.Init(false, new Ed25519PublicKeyParameters(Convert.FromBase64String(key.Trim()), 0));
        verifier.BlockUpdate(data, 0, data.Length);
        return verifier.VerifySignature(Convert.FromBase64String(signature.Trim()));
    }
}
