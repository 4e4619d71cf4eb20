/*
 * Holds a teller name and a password as fixed eight-character buffers, filled either from strings
 * through the properties or from raw bytes through SetTeller and SetPassword, and read back as
 * trimmed strings. Every writer pads unused slots with NUL, and a writer given more than eight
 * characters or bytes leaves the buffer as it was. The getters differ: Teller drops NULs, while
 * Password turns them into spaces before trimming.
 */
using System;
using System.Text;

namespace ObneDor.TcpServer
{
    public class TellInfo
    {
        /// <summary>
        /// Always eight slots, allocated in the constructor; the setters overwrite them in place
        /// and never resize.
        /// </summary>
        private char[] teller;
        private char[] password;

        public TellInfo()
        {
            teller = new char[8];
            password = new char[8];
        }

        public string Teller
        {
            get
            {
                StringBuilder s = new StringBuilder();
                foreach (char ch in teller)
                {
                    s.Append(ch);
                }
                // Removes every NUL, even one between characters, then trims whitespace; for
                // example, slots A, B and six NULs give "AB".
                return s.ToString().Replace("\0", "").Trim();
            }
            set
            {
                try
                {
                    // Round-tripping through ASCII replaces each non-ASCII character with '?'; a
                    // null value throws here and lands in the catch, which blanks the buffer.
                    char[] ch = Encoding.ASCII.GetChars(Encoding.ASCII.GetBytes(value));
                    // A longer value is ignored without error, so the previous teller stays.
                    if (ch.Length <= 8)
                    {
                        for (int i = 0; i < 8; i++)
                        {
                            if (i < ch.Length)
                            {
                                teller[i] = ch[i];
                            }
                            else
                            {
                                teller[i] = '\0';
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    for (int i = 0; i < 8; i++)
                    {
                        teller[i] = '\0';
                    }
                }
            }
        }

        public string Password
        {
            get
            {
                StringBuilder s = new StringBuilder();
                foreach (char ch in password)
                {
                    s.Append(ch);
                }
                // Unlike Teller, NULs become spaces, so an inner NUL survives as a space while
                // leading and trailing ones are trimmed away.
                return s.ToString().Replace('\0', ' ').Trim();
            }
            set
            {
                try
                {
                    char[] ch = Encoding.ASCII.GetChars(Encoding.ASCII.GetBytes(value));
                    if (ch.Length <= 8)
                    {
                        for (int i = 0; i < 8; i++)
                        {
                            if (i < ch.Length)
                            {
                                password[i] = ch[i];
                            }
                            else
                            {
                                password[i] = '\0';
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    for (int i = 0; i < 8; i++)
                    {
                        password[i] = '\0';
                    }
                }
            }
        }
        /// <summary>
        /// Each byte is cast straight to a char, so bytes above 127 become U+0080 to U+00FF rather
        /// than '?'; more than eight bytes leave the buffer unchanged, and a null array is not
        /// caught.
        /// </summary>
        public void SetTeller(byte[] ch)
        {
            if (ch.Length <= 8)
            {
                for (int i = 0; i < 8; i++)
                {
                    if (i < ch.Length)
                    {
                        teller[i] = (char)ch[i];
                    }
                    else
                    {
                        teller[i] = '\0';
                    }
                }
            }
        }
        public void SetPassword(byte[] ch)
        {
            if (ch.Length <= 8)
            {
                for (int i = 0; i < 8; i++)
                {
                    if (i < ch.Length)
                    {
                        password[i] = (char)ch[i];
                    }
                    else
                    {
                        password[i] = '\0';
                    }
                }
            }
        }
    }
}
