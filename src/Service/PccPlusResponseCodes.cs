namespace GalvoZa.PccPlus.Service {

    /// <summary>
    /// *** MUST be a one to one correspondence with the internal print result codes *****
    /// </summary>
    public enum PccPlusResponseCodes {
        /// <summary>
        /// This is the only positive code; 0 means success and negatives are errors. Values go over
        /// the wire as ints, so never renumber.
        /// </summary>
        ReadyToReceiveData = 1,
        Success = 0,
        GeneralError = -1,
        PrinterUnavailable = -2,
        InvalidPrinterGroup = -3,
        PrinterEnumerationError = -4,
        ServiceBusy = -5,
        DataSumCheckError = -6,
        DataStartError = -7,
        FileNotFoundError = -8,
        NoPrinterGroups = -9,
        NoTemplateFiles = -10,
        PrinterJobErrors = -11,
        ExternalPrintProgramError = -12,
        PlugInError = -13

    }
}
