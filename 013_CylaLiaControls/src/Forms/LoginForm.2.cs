/*
 * Declares login form modes and the steps of a calculator-style operation.
 */
namespace CylaLia.Controls.Forms
{
    public enum LoginFormType
    {
        Startup, Logout, Confirmation
    }

    internal enum OperationEnum
    {
        Add, Substract, Multiply, Divide, Result, None, Clear
    }
}
