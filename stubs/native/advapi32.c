/* Stand-in for the advapi32 CryptoAPI calls LiveRegister/Common/Crypt.cs makes, not Microsoft's code: AES-256-CBC with
   a zero IV and PKCS#7 padding (the CryptoAPI defaults for an imported AES key), done by OpenSSL's libcrypto. */
#include <errno.h>
#include <stdlib.h>
#include <string.h>
#include <openssl/evp.h>

#define NTE_BAD_DATA 0x80090005u
#define NTE_BAD_ALGID 0x80090008u
#define NTE_BAD_PROV_TYPE 0x80090014u
#define ERROR_INVALID_PARAMETER 87
#define ERROR_MORE_DATA 234
#define ERROR_NOT_SUPPORTED 50

typedef struct { int refs; } Prov;
typedef struct { unsigned char key[32]; } Key;

static int fail(unsigned int code) { errno = (int)code; return 0; }

int CryptAcquireContext(Prov **phProv, const char *container, const char *provider, unsigned int provType, unsigned int flags)
{
    (void)container; (void)provider; (void)flags;
    if (phProv == NULL) return fail(ERROR_INVALID_PARAMETER);
    if (provType != 24) return fail(NTE_BAD_PROV_TYPE); /* PROV_RSA_AES */
    if ((*phProv = calloc(1, sizeof(Prov))) == NULL) return fail(ENOMEM);
    (*phProv)->refs = 1;
    return 1;
}

int CryptContextAddRef(Prov *hProv, void *reserved, unsigned int flags)
{
    (void)reserved; (void)flags;
    if (hProv == NULL) return fail(ERROR_INVALID_PARAMETER);
    hProv->refs++;
    return 1;
}

int CryptReleaseContext(Prov *hProv, unsigned int flags)
{
    (void)flags;
    if (hProv == NULL) return fail(ERROR_INVALID_PARAMETER);
    if (--hProv->refs == 0) free(hProv);
    return 1;
}

/* PLAINTEXTKEYBLOB: bType 8, bVersion, reserved(2), aiKeyAlg(4) = CALG_AES_256, key length(4) = 32, key bytes. */
int CryptImportKey(Prov *hProv, const unsigned char *data, int len, void *hPubKey, unsigned int flags, Key **phKey)
{
    unsigned int alg, keyLen;
    (void)hPubKey; (void)flags;
    if (hProv == NULL || data == NULL || phKey == NULL || len < 12) return fail(ERROR_INVALID_PARAMETER);
    memcpy(&alg, data + 4, 4);
    memcpy(&keyLen, data + 8, 4);
    if (data[0] != 8 || alg != 0x6610 || keyLen != 32) return fail(NTE_BAD_ALGID);
    if (len < 12 + 32) return fail(NTE_BAD_DATA);
    if ((*phKey = malloc(sizeof(Key))) == NULL) return fail(ENOMEM);
    memcpy((*phKey)->key, data + 12, 32);
    return 1;
}

int CryptDestroyKey(Key *hKey)
{
    if (hKey == NULL) return fail(ERROR_INVALID_PARAMETER);
    free(hKey);
    return 1;
}

/* One whole message per call (Final): in place, *len in = input length, out = output length. */
static int cipher(Key *hKey, int encrypt, unsigned char *data, unsigned int *len)
{
    static const unsigned char iv[16];
    unsigned char *out = malloc(*len + 16);
    int n1 = 0, n2 = 0, ok;
    EVP_CIPHER_CTX *ctx = EVP_CIPHER_CTX_new();
    ok = out && ctx && EVP_CipherInit_ex(ctx, EVP_aes_256_cbc(), NULL, hKey->key, iv, encrypt)
        && EVP_CipherUpdate(ctx, out, &n1, data, (int)*len) && EVP_CipherFinal_ex(ctx, out + n1, &n2);
    if (ok)
    {
        memcpy(data, out, (size_t)(n1 + n2));
        *len = (unsigned int)(n1 + n2);
    }
    EVP_CIPHER_CTX_free(ctx);
    free(out);
    return ok ? 1 : fail(NTE_BAD_DATA);
}

int CryptEncrypt(Key *hKey, void *hHash, int final, unsigned int flags, unsigned char *data, unsigned int *len, unsigned int bufLen)
{
    unsigned int need;
    (void)hHash; (void)flags;
    if (hKey == NULL || len == NULL) return fail(ERROR_INVALID_PARAMETER);
    if (!final) return fail(ERROR_NOT_SUPPORTED);
    need = (*len / 16 + 1) * 16;
    if (data == NULL) { *len = need; return 1; }
    if (bufLen < need) { *len = need; return fail(ERROR_MORE_DATA); }
    return cipher(hKey, 1, data, len);
}

int CryptDecrypt(Key *hKey, void *hHash, int final, unsigned int flags, unsigned char *data, unsigned int *len)
{
    (void)hHash; (void)flags;
    if (hKey == NULL || data == NULL || len == NULL) return fail(ERROR_INVALID_PARAMETER);
    if (!final) return fail(ERROR_NOT_SUPPORTED);
    if (*len == 0 || *len % 16 != 0) return fail(NTE_BAD_DATA);
    return cipher(hKey, 0, data, len);
}
