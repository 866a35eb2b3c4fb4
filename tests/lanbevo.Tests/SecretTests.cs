/*
 * Checks BcSecret's password encryption: encrypting hides the text and sets IsEncryped, and
 * decrypting with the same password restores both the text and its Hash.
 */
using System;
using lanbevo;
using Xunit;

namespace lanbevo.Tests
{
    public class SecretTests
    {
        [Fact]
        public void NoteEncryptsAndDecryptsWithItsPassword()
        {
            var note = new BcSecret { Secret = "Flank march on turn 3" };
            // The hash is read before encrypting, so the round trip can be shown to leave it
            // unchanged.
            string plainHash = note.Hash;
            Assert.False(string.IsNullOrEmpty(plainHash));

            note.Encrypt("hunter22");
            Assert.True(note.IsEncryped);
            Assert.DoesNotContain("Flank", note.Secret);

            note.Decrypt("hunter22");
            Assert.False(note.IsEncryped);
            Assert.Equal("Flank march on turn 3", note.Secret);
            Assert.Equal(plainHash, note.Hash);
        }

        [Fact]
        public void WrongPasswordIsRefusedAndNoteStaysEncrypted()
        {
            var note = new BcSecret { Secret = "Reserves behind the hill" };
            note.Encrypt("right-password");
            string cipher = note.Secret;

            // A wrong password throws a plain Exception with this message and leaves the cipher
            // text and the encrypted flag as they were.
            var ex = Assert.Throws<Exception>(() => note.Decrypt("wrong-password"));
            Assert.Equal("Decryption failed. Try another password.", ex.Message);
            Assert.True(note.IsEncryped);
            Assert.Equal(cipher, note.Secret);
        }
    }
}
