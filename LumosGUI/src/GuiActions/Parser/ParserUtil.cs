using System;
using System.Reflection;
using com.calitha.goldparser;
using LumosLIB.Tools;

namespace Lumos.GUI.GuiActions.Parser
{
    /// <summary>
    /// Utilities to help managing the Parser
    /// </summary>
    public static class ParserUtil
    {
        /// <summary>
        /// Tries to create a generic <see cref="Statement"/> object.
        /// </summary>
        /// <param name="token">A <see cref="NonterminalToken"/> identifying the desired Statement</param>
        /// <returns>A generic <see cref="Statement"/> object if successful, <code>null</code> otherwise</returns>
        public static Statement CreateStatement(NonterminalToken token)
        {
            // Also returns null when a Statement's child is not a NonterminalToken, because the
            // "as" cast yields null.
            if (token == null)
                return null;
            //Statement is like a placeholder, so skip it
            if (token.Symbol.Name.Equals("Statement"))
                return CreateStatement(token.Tokens[0] as NonterminalToken);

            // Any failure returns null instead of throwing: an unknown type, a failed cast, or an
            // exception from SetTokens.
            try
            {
                // The grammar symbol name must match a class name in this namespace in the
                // executing assembly.
                Type type = Assembly.GetExecutingAssembly().GetType("Lumos.GUI.GuiActions.Parser." + token.Symbol.Name);

                if (ReflectionTools.hasEmptyPublicConstructor(type))
                {
                    var instance = (Statement)Activator.CreateInstance(type);
                    // The instance is dropped if it rejects the tokens.
                    if (instance.SetTokens(token.Tokens))
                        return instance;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
