/*
 * Turns an exception into text. The static GetExceptionMessage adds one part per flag set in an
 * ExceptionShowOption value, and the instance overload applies the option chosen at construction.
 * GetFullExceptionMessage lists the messages of the whole inner-exception chain.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace CommTools
{
    public class ExceptionHandler
    {
        private ExceptionShowOption _exceptionOptions;

        /// <summary>
        /// The default shows only the message line.
        /// </summary>
        public ExceptionHandler(ExceptionShowOption option = ExceptionShowOption.ShowMessage)
        {
            _exceptionOptions = option;
        }

        public string GetExceptionMessage(Exception exceptionObject)
        {
            return GetExceptionMessage(exceptionObject, _exceptionOptions);
        }

        /// <summary>
        /// Flags are tested with a bitwise AND, so several can be combined. Parts appear in the
        /// order type, source, method, message, stack trace, joined with CRLF; no flag set gives an
        /// empty string.
        /// </summary>
        public static string GetExceptionMessage(Exception exceptionObject, ExceptionShowOption option)
        {
            var result = new List<string>();

            if((option & ExceptionShowOption.ShowExceptionType) == ExceptionShowOption.ShowExceptionType)
            {
                result.Add("Exception type: " + exceptionObject.GetType().ToString());
            }
            if((option & ExceptionShowOption.ShowSource) == ExceptionShowOption.ShowSource)
            {
                result.Add("Source: " + exceptionObject.Source);
            }
            if((option & ExceptionShowOption.ShowMethod) == ExceptionShowOption.ShowMethod)
            {
                // Parameter types use Type.Name, so Save(int count, string path) shows as "Method:
                // Save(Int32 count, String path)".
                string method = "Method: " + exceptionObject.TargetSite.Name + "(";
                List<string> parameters = new List<string>();
                foreach(ParameterInfo parameter in exceptionObject.TargetSite.GetParameters())
                {
                    parameters.Add(parameter.ParameterType.Name + " " + parameter.Name);
                }

                method += string.Join(", ", parameters.ToArray());
                method += ")";
                result.Add(method);
            }
            if((option & ExceptionShowOption.ShowMessage) == ExceptionShowOption.ShowMessage)
            {
                result.Add("Message: " + exceptionObject.Message);
            }
            if((option & ExceptionShowOption.ShowStackTrace) == ExceptionShowOption.ShowStackTrace)
            {
                result.Add("StackTrace:\r\n" + exceptionObject.StackTrace);
            }

            return string.Join("\r\n", result.ToArray());
        }

        /// <summary>
        /// Walks InnerException links from the outermost exception inward; a null argument gives an
        /// empty list.
        /// </summary>
        public static List<string> GetFullExceptionMessage(Exception exceptionObject)
        {
            var result = new List<string>();
            while(exceptionObject != null)
            {
                result.Add(exceptionObject.Message);
                exceptionObject = exceptionObject.InnerException;
            }
            return result;
        }
    }
}
