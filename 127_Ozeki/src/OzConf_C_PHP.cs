/*
 * Holds the settings for a PHP connection: the path of the PHP command-line executable and the
 * script source, both shown in the General tab and both validated as not empty. A new
 * configuration starts with an example script and a default executable path chosen by the
 * operating system.
 */
using Newtonsoft.Json;
using Ozeki.Libs.Rtf;
using Ozeki.Libs.Rtf.ControlCodes;
using Ozeki.Libs.Rtf.Elements;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace Ozeki {
[OzA_NiceTypeName("PHP")]
[DataContract(Name="OzConf_C_PHP", Namespace="Ozeki")]
public class OzConf_C_PHP : OzConf_C_Chat {

    [DataMember]
    [OzA_Validator(typeof(OzValidator_NotEmpty))]
    [OzA_Form("PathExe", Label="PHP CLI", LabelPosition=OzA.LabelPosition.Before, TabPage="General", GroupBox="Script", CSSStyle="width: 460px;", Description="Please provide the full path of the php executable.")]
    public string PathExe {
        get; set;
    }

    [DataMember]
    [OzA_Validator(typeof(OzValidator_NotEmpty))]
    [OzA_Form("Script", Label="Source", LabelPosition=OzA.LabelPosition.Before, Type=typeof(OzGPC_CodeEditor), InitParameters=new object[] { SolvaVexSyntax.PHP, false }, TabPage="General", GroupBox="Script", CSSStyle="width: 460px; height: 260px;", Description="Please provide the source of your script you wish to execute.")]
    public string Script {
        get; set;
    }

    /// <summary>
    /// Example script that swaps the sender and recipient connection and address of the incoming
    /// message and echoes it back as JSON, so the connection replies to the sender. With no
    /// argument it prints nothing.
    /// </summary>
    const string exampleCodePhp = @"<?php
if (sizeof($argv) > 1) {
    $myJSON = json_decode($argv[1], true);
    
    $fromConnection = $myJSON['FromConnection'];
    $fromAddress    = $myJSON['FromAddress'];
    
    $toConnection = $myJSON['ToConnection'];
    $toAddress    = $myJSON['ToAddress'];
    
    $myJSON['ToConnection'] = $fromConnection;
    $myJSON['ToAddress']    = $fromAddress;
    
    $myJSON['FromConnection'] = $toConnection;
    $myJSON['FromAddress']    = $toAddress;
    
    echo json_encode($myJSON);
}
?>";

    public OzConf_C_PHP() {
        Script = exampleCodePhp;
        // On a system that is neither Linux nor Windows, PathExe is left unset.
        if (CyneTraWindows.IsRunningOnLinux()) {
            PathExe = "/usr/bin/php7.2";
        } else if(CyneTraWindows.IsRunningOnWindows()) {
            // The value is copied from the static field at construction time, so it may be null if
            // that field was never set.
            PathExe = OzFeaturePHP.PHPPathExe;
        }
    }
}

}
