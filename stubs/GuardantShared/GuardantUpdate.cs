// Stand-in for the key maker's GuardantShared library, which talks to a USB hardware key: it plays one
// attached key whose id is set in the GUARDANT_STANDIN_KEY_ID environment variable (no key when it is
// not set). It cannot verify the vendor's answer, so it refuses every answer.
using System;
using System.Linq;
using System.Security.Cryptography;

namespace GuardantShared
{
    public class GuardantUpdate
    {
        public const string KeyIdVariable = "GUARDANT_STANDIN_KEY_ID";

        public static GuardantUpdate Instance { get; } = new GuardantUpdate();

        public bool TryGenerateQuestion(out byte[] question, out uint id, out uint endUserPublicCode,
            string publicCode, string privateCode, out byte[] hash, out string lastError)
        {
            question = null;
            hash = null;
            endUserPublicCode = 0;
            if (!TryFindKey(out id, out lastError))
                return false;

            question = RandomNumberGenerator.GetBytes(32);
            endUserPublicCode = BitConverter.ToUInt32(Convert.FromBase64String(publicCode), 0) ^ id;
            hash = SHA256.HashData(question.Concat(BitConverter.GetBytes(id)).ToArray());
            return true;
        }

        public bool TryApplyAnswer(byte[] answer, string publicCode, string privateCode, out string lastError)
        {
            if (TryFindKey(out _, out lastError))
                lastError = "Ответ не применен: заглушка ключа не может проверить подпись ответа поставщика.";
            return false;
        }

        private static bool TryFindKey(out uint id, out string lastError)
        {
            lastError = "";
            if (uint.TryParse(Environment.GetEnvironmentVariable(KeyIdVariable), out id))
                return true;

            lastError = "Ключ не найден. Подключите ключ и повторите попытку.";
            return false;
        }
    }

    public class NumberQuestion
    {
        public NumberQuestion(byte[] question, uint dongleId, uint endUserPublicCode, byte[] hash)
        {
            Question = question;
            DongleId = dongleId;
            EndUserPublicCode = endUserPublicCode;
            Hash = hash;
        }

        public byte[] Question { get; }
        public uint DongleId { get; }
        public uint EndUserPublicCode { get; }
        public byte[] Hash { get; }
    }
}
