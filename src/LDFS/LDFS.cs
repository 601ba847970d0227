/*
 * Loads an assembly from a file path and finds a type by namespace and class name. It creates an
 * instance with the parameterless constructor, calls a named public method with the given
 * arguments and returns that method's result. Load and invoke errors are shown in a message box,
 * and the call then returns 0.
 */
using System;
using System.Reflection;
using Calleno.MMICommon;

namespace LDFS
{
    class LDFS
    {
        private static Assembly MyAssembly;
        public System.Object Invoke(string szlpFileName, string szNamespace, string szClassName, string szlpProcName, System.Object[] ObjArray_Parameter)
        {
            try
            {
                // The assembly is kept in a static field, so each call replaces the one held from
                // the previous call.
                MyAssembly = Assembly.LoadFrom(szlpFileName);
                Type[] vTypeArray = MyAssembly.GetTypes();
                foreach (Type vTemp in vTypeArray)
                {
                    if (vTemp.Namespace == szNamespace && vTemp.Name == szClassName)
                    {
                        // GetMethod by name alone throws AmbiguousMatchException for overloaded
                        // methods. That exception ends up in the catch below.
                        MethodInfo myMethodInfo = vTemp.GetMethod(szlpProcName);
                        if (myMethodInfo != null)
                        {
                            object TypeClassInstance = Activator.CreateInstance(vTemp);
                            return myMethodInfo.Invoke(TypeClassInstance, ObjArray_Parameter);
                        }
                        else
                            ShowMessageBox.Show("Dll Load Error !");
                    }
                }
            }
            catch (Exception ex)
            {
                ShowMessageBox.Show("Dll Load Error ! \n" + ex.Message);
            }
            // Boxed int 0 is returned when no type matches, the method is missing, or an exception
            // was caught.
            return 0;
        }
    }
}
