// Draws the pages that the program writes: Music.htm, and button.htm, the board's readings and tables with a form
// for the commands that HttpServer.ProcessCommand parses.

// Arguments in the order that HWmonitorObj.Create_Hw_information writes them.
function Ini_EVDT(Name, Max, Low, Current, Precision, Step, Index) {
    this.Name = Name;
    this.Max = Max;
    this.Low = Low;
    this.Current = Current;
    this.Precision = Precision;
    this.Step = Step;
    this.Index = Index;
}

function Ini_Fre_Table(Name, Max, Min, Current, Precision, Desp, Step_Level) {
    this.Name = Name;
    this.Max = Max;
    this.Min = Min;
    this.Current = Current;
    this.Precision = Precision;
    this.Desp = Desp;
    this.Step_Level = Step_Level;
}

function Row(Cells) {
    return "<tr><td>" + Cells.join("</td><td>") + "</td></tr>";
}

function Show_Hw_Page() {
    var k, Html, Commands;
    Html = "<table>" + Row(["CPU fan", CPU_Fan_Value + " rpm"]) + Row(["CPU temperature", CPU_Temp_Value + " C"])
        + Row(["Vcore", Vcore_Value / 1000 + " V"]) + Row(["System temperature", Sys_TempValue + " C"])
        + Row(["Machine", M_Name]) + Row(["User", User_Name]) + Row(["OS", OS_Ver]) + Row(["Up time", OS_Tick]) + "</table>";
    Html += "<form method='POST' action='/'><input type='hidden' name='GOTO' value='button.htm'><table>";
    // The six frequency fields go in Fre_Table order, each in the unit of its Precision.
    for (k = 0; k < Fre_Table.length; k++) {
        var F = Fre_Table[k];
        Html += Row([F.Name, "<input name='Current_Fre_Input' value='" + F.Current / F.Precision + "'> " + F.Desp,
            F.Min / F.Precision + " to " + F.Max / F.Precision, "default " + Default_Fre_Table[k].Current / F.Precision]);
    }
    for (k = 0; k < EVDT_Table.length; k++) {
        var V = EVDT_Table[k];
        Html += Row([V.Name, "<input name='Current_Vol__Input" + V.Index + "' value='" + V.Current / V.Precision + "'> V",
            V.Low / V.Precision + " to " + V.Max / V.Precision + ", step " + V.Step / V.Precision,
            "default " + Default_EVDT_Table[k].Current / V.Precision]);
    }
    Commands = [[0, "Set frequencies"], [1, "Set voltages"], [2, "Reset"], [3, "Shutdown"], [4, "Suspend"], [5, "Hibernate"], [7, "Real-time ratio change"]];
    Html += "</table><select name='CMD'>";
    for (k = 0; k < Commands.length; k++) {
        Html += "<option value='" + Commands[k][0] + "'>" + Commands[k][1] + "</option>";
    }
    document.body.innerHTML = Html + "</select> <input type='submit' value='Send'></form>";
}

window.onload = function () {
    if (typeof Fre_Table != "undefined") Show_Hw_Page();
};

// Music.htm: one entry for each .MP3 file that File_Search found, shown in Play_Area.
function Ini_Music_Array(Path, File) {
    this.Path = Path;
    this.File = File;
}

function Show_Music() {
    var k, Html = "";
    for (k = 0; k < Music_Array.length; k++) {
        Html += Music_Array[k].Path + " : " + Music_Array[k].File + "<br>";
    }
    document.getElementById("Play_Area").innerHTML = Html;
}
