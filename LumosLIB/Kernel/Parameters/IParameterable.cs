/*
 * Lets an object list parameters of one kind and read, set or test a value for each.
 */
using System.Collections.Generic;

namespace LumosLIB.Kernel
{
    public interface IParameterable<TParameter> where TParameter : ParameterBase
    {
        List<TParameter> Parameters { get; }

        object getParameter(TParameter parameter);

        bool setParameter(TParameter parameter, object value);

        bool testParameter(TParameter parameter, object value);
    }
}
