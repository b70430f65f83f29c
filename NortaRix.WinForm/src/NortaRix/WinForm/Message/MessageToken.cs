/*
 * Wraps a string token that marks messages. Two tokens are equal only when both strings are
 * non-empty and identical, so a null or empty token matches nothing, not even itself.
 */
using System;

namespace NortaRix.WinForm.Message
{
    /// <summary>
    /// 自动化消息标记Token
    /// </summary>
    public sealed class MessageToken : IEquatable<MessageToken>
    {
        public string Token { get; private set; }


        public MessageToken(string token)
        {
            Token = token;
        }

        public bool Equals(MessageToken? other)
        {
            if (other == null
                || string.IsNullOrEmpty(Token)
                || string.IsNullOrEmpty(other.Token))
                return false;
            return other?.Token == Token;
        }
    }


}
