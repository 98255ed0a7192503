namespace RG.ControlIO.Properties {
    /// <summary>
    ///   Classe di risorse fortemente tipizzata per la ricerca di stringhe localizzate e così via.
    /// </summary>
    // Questa classe è stata generata automaticamente dalla classe StronglyTypedResourceBuilder
    // tramite uno strumento quale ResGen o Visual Studio.
    // Per aggiungere o rimuovere un nome di membro, modificare il file ResX e rieseguire ResGen
    // con l'opzione /str oppure ricompilare il progetto VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Restituisce l'istanza di ResourceManager nella cache utilizzata da questa classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("RG.ControlIO.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Esegue l'override della proprietà CurrentUICulture del thread corrente per tutte le
        ///   ricerche di risorse eseguite utilizzando questa classe di risorse fortemente tipizzata.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Sorry, the module version you&apos;re attempting to connect is not compatible with the PC part. Please update the .NET node..
        /// </summary>
        public static string Advantech4704_Old_Node_Incompatibility {
            get {
                return ResourceManager.GetString("Advantech4704_Old_Node_Incompatibility", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Sorry, the module version you&apos;re attempting to connect is not compatible with the PC part. Please update the .NET node..
        /// </summary>
        public static string Advantech4750_Old_Node_Incompatibility {
            get {
                return ResourceManager.GetString("Advantech4750_Old_Node_Incompatibility", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Error.
        /// </summary>
        public static string App_Main_FatalError {
            get {
                return ResourceManager.GetString("App_Main_FatalError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Links order {0}.
        /// </summary>
        public static string BaseLinkData_Update {
            get {
                return ResourceManager.GetString("BaseLinkData_Update", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a APP PAUSED.
        /// </summary>
        public static string BtPauseCommand_Execute {
            get {
                return ResourceManager.GetString("BtPauseCommand_Execute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a {0} node&apos;s modules are paused..
        /// </summary>
        public static string BtPauseCommand_Execute2 {
            get {
                return ResourceManager.GetString("BtPauseCommand_Execute2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a APP STARTED.
        /// </summary>
        public static string BtPlayCommand_Execute {
            get {
                return ResourceManager.GetString("BtPlayCommand_Execute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Plugin&apos;s Start functions have completed for {0} modules..
        /// </summary>
        public static string BtPlayCommand_Execute2 {
            get {
                return ResourceManager.GetString("BtPlayCommand_Execute2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Cannot open File..
        /// </summary>
        public static string Cannot_Open_File_Message {
            get {
                return ResourceManager.GetString("Cannot_Open_File_Message", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Input cycle time must be between 1 and 500 ms.
        /// </summary>
        public static string Cycle_Time_Range_Message {
            get {
                return ResourceManager.GetString("Cycle_Time_Range_Message", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Error clearing memory for digital outputs or integer outputs or float outputs or string outputs.
        /// </summary>
        public static string Error_Clearing_Memory {
            get {
                return ResourceManager.GetString("Error_Clearing_Memory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Error creating plugin {0}:\n{1}.
        /// </summary>
        public static string Error_Creating_Plugin {
            get {
                return ResourceManager.GetString("Error_Creating_Plugin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Error creating plugin {0}:\n{1}.\r\nError:\n{2}\n\n.
        /// </summary>
        public static string Error_Creating_Plugin_With_Exception {
            get {
                return ResourceManager.GetString("Error_Creating_Plugin_With_Exception", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Error dragging the node between categories.
        /// </summary>
        public static string Error_Dragging_Node {
            get {
                return ResourceManager.GetString("Error_Dragging_Node", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Please remove manually the following assemblies from the Plugins folder:\n.
        /// </summary>
        public static string Error_Duplicated_Assemblies_Detected {
            get {
                return ResourceManager.GetString("Error_Duplicated_Assemblies_Detected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Error feeding version in node.
        /// </summary>
        public static string Error_Feeding_Version {
            get {
                return ResourceManager.GetString("Error_Feeding_Version", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a File doesn&apos;t exists.
        /// </summary>
        public static string Error_File_Doesnt_Exist {
            get {
                return ResourceManager.GetString("Error_File_Doesnt_Exist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Error loading Plugins:\n.
        /// </summary>
        public static string Error_Loading_Assembly {
            get {
                return ResourceManager.GetString("Error_Loading_Assembly", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Error loading {0}..
        /// </summary>
        public static string Error_Loading_File {
            get {
                return ResourceManager.GetString("Error_Loading_File", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Error loading Plugin {0}:\n{1}.
        /// </summary>
        public static string Error_Loading_Plugin {
            get {
                return ResourceManager.GetString("Error_Loading_Plugin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Error loading Plugin {0}:\nNode with the same name already loaded.
        /// </summary>
        public static string Error_Loading_Plugins_Duplicate_Classes {
            get {
                return ResourceManager.GetString("Error_Loading_Plugins_Duplicate_Classes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Error loading Plugin {0}:\nCategory not specified in RGPlugin attribute.
        /// </summary>
        public static string Error_Plugin_Category_Not_Specified {
            get {
                return ResourceManager.GetString("Error_Plugin_Category_Not_Specified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a .
        /// </summary>
        public static string Error_Plugins_AfterUpdate {
            get {
                return ResourceManager.GetString("Error_Plugins_AfterUpdate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a .
        /// </summary>
        public static string Error_Plugins_BeforeUpdate {
            get {
                return ResourceManager.GetString("Error_Plugins_BeforeUpdate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Error invoking plugins&apos; Destroy function.
        /// </summary>
        public static string Error_Plugins_Destroy {
            get {
                return ResourceManager.GetString("Error_Plugins_Destroy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Error invoking plugins&apos; Initialize function.
        /// </summary>
        public static string Error_Plugins_Initialize {
            get {
                return ResourceManager.GetString("Error_Plugins_Initialize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Error invoking plugins&apos; Reset function.
        /// </summary>
        public static string Error_Plugins_Reset {
            get {
                return ResourceManager.GetString("Error_Plugins_Reset", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Error invoking plugins&apos; Update function.
        /// </summary>
        public static string Error_Plugins_Update {
            get {
                return ResourceManager.GetString("Error_Plugins_Update", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Error saving on.
        /// </summary>
        public static string Error_Saving_File_Message {
            get {
                return ResourceManager.GetString("Error_Saving_File_Message", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Error in undo/redo operation.
        /// </summary>
        public static string Error_UndoRedo {
            get {
                return ResourceManager.GetString("Error_UndoRedo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Closes the application and clears the application&apos;s variables..
        /// </summary>
        public static string ExitApplicationCommand_ClearAppVariablesAndTerminatesApp {
            get {
                return ResourceManager.GetString("ExitApplicationCommand_ClearAppVariablesAndTerminatesApp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Closes the application and terminates the application&apos;s node..
        /// </summary>
        public static string ExitApplicationCommand_TerminatesApplication {
            get {
                return ResourceManager.GetString("ExitApplicationCommand_TerminatesApplication", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a File corrupted or wrong file format.
        /// </summary>
        public static string File_Corrupted_Message {
            get {
                return ResourceManager.GetString("File_Corrupted_Message", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a File successfully opened.
        /// </summary>
        public static string File_Opened_Message {
            get {
                return ResourceManager.GetString("File_Opened_Message", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a File successfully saved to.
        /// </summary>
        public static string File_Saved_To_Message {
            get {
                return ResourceManager.GetString("File_Saved_To_Message", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a An error occurred while loading the following plugins. Please remove them manually from the applicaiton folder:\n\n.
        /// </summary>
        public static string Generic_Error_Loading_Assembly {
            get {
                return ResourceManager.GetString("Generic_Error_Loading_Assembly", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a .
        /// </summary>
        public static string InternalCustomNodeAsync_Start {
            get {
                return ResourceManager.GetString("InternalCustomNodeAsync_Start", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a .
        /// </summary>
        public static string InternalCustomNodeAsync_Stop {
            get {
                return ResourceManager.GetString("InternalCustomNodeAsync_Stop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Loops detected in connections. This is not a supported configuration.\nIf you confirm, these connections will be deleted..
        /// </summary>
        public static string LoopsDetected {
            get {
                return ResourceManager.GetString("LoopsDetected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Module&apos;s execution is paused. Run the simulation and click on the button to execute a single module&apos;s cycle time.
        /// </summary>
        public static string MainWindow_BtDebugStep {
            get {
                return ResourceManager.GetString("MainWindow_BtDebugStep", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Error in create node..
        /// </summary>
        public static string MainWindow_CreateNode {
            get {
                return ResourceManager.GetString("MainWindow_CreateNode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Execution error.
        /// </summary>
        public static string MainWindow_LaunchApp1 {
            get {
                return ResourceManager.GetString("MainWindow_LaunchApp1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a WARNING - You selected a string too large. We will create a string of {0} items..
        /// </summary>
        public static string MaxStringSizeInfo {
            get {
                return ResourceManager.GetString("MaxStringSizeInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Error on reset..
        /// </summary>
        public static string ResetCommand_Execute {
            get {
                return ResourceManager.GetString("ResetCommand_Execute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Do you want to save changes?.
        /// </summary>
        public static string Save_Changes_Message {
            get {
                return ResourceManager.GetString("Save_Changes_Message", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a {0} at your service.....
        /// </summary>
        public static string SystrayTooltip {
            get {
                return ResourceManager.GetString("SystrayTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Attention! The module version you&apos;re attempting to connect is not compatible with the PC part. Please remove the cable from the module node to connect it to Control IO..
        /// </summary>
        public static string Utils_AddMemoryAddressReservedForControlIO {
            get {
                return ResourceManager.GetString("Utils_AddMemoryAddressReservedForControlIO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Do you want to delete current graph?.
        /// </summary>
        public static string Utils_ClearCurrentDiagram {
            get {
                return ResourceManager.GetString("Utils_ClearCurrentDiagram", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a  ValidateLoadPlugins
        /// </summary>
        public static string ValidateLoadPlugins1 {
            get {
                return ResourceManager.GetString("ValidateLoadPlugins1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Loading plugin &apos;{0}&apos;.
        /// </summary>
        public static string ValidateLoadPlugins2 {
            get {
                return ResourceManager.GetString("ValidateLoadPlugins2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Result:\n.
        /// </summary>
        public static string ValidateLoadPlugins3 {
            get {
                return ResourceManager.GetString("ValidateLoadPlugins3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Validaiton function.
        /// </summary>
        public static string ValidateLoadPlugins4 {
            get {
                return ResourceManager.GetString("ValidateLoadPlugins4", resourceCulture);
            }
        }
    }
}
