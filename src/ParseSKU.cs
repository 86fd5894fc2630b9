/*
 * Handles the "/sku" switch. With exactly that one argument, it runs MEFWSKUCheckTool, copies its
 * code (2, 3, 1 or -1) into SKUVersion and sets ExitCode to 0. Any other argument list gives
 * ExitCode 1 and leaves SKUVersion at 0.
 */
namespace FWDetect_TGL
{
    public class ParseSKU
    {
        int APPLICABLE = 0;
        int NOT_APPLICABLE = 1;

        public int SKUVersion
        {
            get;
        }

        public int ExitCode
        {
            get;
        }

        public ParseSKU(string[] args)
        {
            ExitCode = NOT_APPLICABLE;

            if (args.Length == 1)
            {
                // The comparison is exact and case-sensitive, so "/SKU" counts as not applicable.
                if (args[0] == "/sku")
                {
                    MEFWSKUCheckTool SKU = new MEFWSKUCheckTool();
                    SKUVersion = SKU.ExitCode;
                    ExitCode = APPLICABLE;
                }
                else
                {
                    ExitCode = NOT_APPLICABLE;
                }
            }
            else
            {
                ExitCode = NOT_APPLICABLE;
            }
        }
    }
}
