/*
 * Opens the named file with an Attributes object, prints any error the constructor reports, then
 * walks the records from the first until Get_Next_Record returns false, printing each result. With
 * a name argument it looks that record up, and with a value too it updates the record and looks it
 * up again. Each call leaves its outcome in the object's Field_Name, Field_Value and
 * Error_Message, which Show reads right after the call.
 */
using System;
using Callaro.Attributes;

// Lists every record of an information file; given a name, finds it; given a value too, updates it.
// Usage: dotnet run --project example -- <file> [name [value]]
public class Program
{
    public static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.WriteLine("Usage: dotnet run --project example -- <file> [name [value]]");
            return 1;
        }

        Attributes oAttributes;

        try
        {
            oAttributes = new Attributes(args[0]);
        }
        catch (Exception e)
        {
            Console.WriteLine("new Attributes(" + args[0] + ") threw: " + e.Message);
            return 1;
        }

        // The constructor can report a failure here instead of throwing; the run goes on so the
        // calls below show their own failures.
        if (oAttributes.Error_Message != "")
            Console.WriteLine("new Attributes(" + args[0] + "): " + oAttributes.Error_Message);

        bool bResult = oAttributes.Get_First_Record();
        Show("Get_First_Record()", bResult, oAttributes);

        // The last, failing Get_Next_Record is printed too, so a successful listing ends with one
        // False line.
        while (bResult)
        {
            bResult = oAttributes.Get_Next_Record();
            Show("Get_Next_Record()", bResult, oAttributes);
        }

        if (args.Length > 1)
            Show("Get_Specified_Row(" + args[1] + ")", oAttributes.Get_Specified_Row(args[1]), oAttributes);

        if (args.Length > 2)
        {
            Show("Update_Attribute(" + args[1] + ", " + args[2] + ")", oAttributes.Update_Attribute(args[1], args[2]), oAttributes);
            // Looking the name up again shows what the object now reports for it after the update.
            Show("Get_Specified_Row(" + args[1] + ")", oAttributes.Get_Specified_Row(args[1]), oAttributes);
        }

        return 0;
    }

    private static void Show(string sCall, bool bResult, Attributes oAttributes)
    {
        // A failing call is shown with Error_Message only, since the fields may be blank or left
        // over from an earlier record.
        if (bResult)
            Console.WriteLine(sCall + " = True: " + oAttributes.Field_Name + " = " + oAttributes.Field_Value);
        else
            Console.WriteLine(sCall + " = False " + oAttributes.Error_Message);
    }
}
