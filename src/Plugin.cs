using System;

using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;

namespace DISNet
{
    /// <summary>
    /// The class that the host loads: hands each call on to Manager.
    /// </summary>
    public class Plugin : IPluginHandleEvaluation
    {
        public TermInfo[] TermsHandled
        {
            get
            {
                return Manager.TermsHandled;
            }
        }

        public void Initialize()
        {
            Manager.Initialize();
        }

        public Boolean ExpressionEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result)
        {
            return Manager.ExpressionEvaluation(root, args, ref context, ref result);
        }

        public Boolean NumericEvaluation(Term value, TNumber[] args, ref TNumber result)
        {
            return Manager.NumericEvaluation(value, args, ref result);
        }

        public void Dispose()
        {
        }
    }
}
