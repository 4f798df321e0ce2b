using System;
using System.Collections.Generic;
using System.Text;

namespace Sellelor.Discovery
{
    /// <summary>
    /// Scans VISA for PXI instrument resources, names each by model and keeps them in a list
    /// ordered by chassis then slot.
    /// </summary>
    public class DeviceFinder
    {
        /// <summary>
        /// Sorts on every read, so callers always see chassis and slot order even after the list
        /// changes.
        /// </summary>
        public List<Module> Modules
        {
            get
            {
                SortModuleListBySlot();
                return mModuleList;
            }
        }

        private readonly List<Module> mModuleList;
        private readonly Dictionary<string, string> mVidPidToModelMap;

        /// <summary>
        /// Leaves the VID:PID map null, so models fall back to the raw "VVVV:PPPP" text.
        /// </summary>
        public DeviceFinder()
        {
            mModuleList = new List<Module>();
        }

        /// <summary>
        /// An empty visaLibrary keeps the default library; a null one throws on Length.
        /// </summary>
        public DeviceFinder(Dictionary<string, string> vidPidToModelMap, string visaLibrary)
        {
            mModuleList = new List<Module>();
            mVidPidToModelMap = vidPidToModelMap;
            if (visaLibrary.Length > 0)
            {
                mVisaLibrary = visaLibrary;
            }
        }

        public DeviceFinder(string discoveryFilter, Dictionary<string, string> vidPidToModelMap, string visaLibrary)
        {
            mModuleList = new List<Module>();
            mDiscoveryFilter = discoveryFilter;
            mVidPidToModelMap = vidPidToModelMap;
            if (visaLibrary.Length > 0)
            {
                mVisaLibrary = visaLibrary;
            }
        }

        /// <summary>
        /// An empty supportedModels list accepts every model found.
        /// </summary>
        public List<Module> Find(List<string> supportedModels)
        {
            return FindModules(supportedModels);
        }

        /// <summary>
        /// Opens the VISA library, lists matching resources, reads model, slot and chassis for
        /// each, and returns the sorted list.
        /// </summary>
        private List<Module> FindModules(List<string> supportedModels)
        {
            // from VISA library, visa.h header file
            const int VI_FIND_BUFLEN = 256;
            const int VI_SUCCESS = 0;

            const int VI_ATTR_MODEL_NAME = -1073807241;
            const int VI_ATTR_MANF_ID = 1073676505;
            const int VI_ATTR_MODEL_CODE = 1073676511;
            const int VI_ATTR_SLOT = 1073676520;
            const int VI_ATTR_PXI_CHASSIS = 1073676806;

            // Each search starts from an empty list, so repeated calls do not pile up duplicates.
            mModuleList.Clear();
            int defaultRM;
            int status;

            List<string> resourceInfo = new List<string>();
            // Sorts the caller's list in place, so the caller sees its order change.
            supportedModels.Sort();

            // Any failure here throws, and no module list is returned.
            status = AbsIO.OpenLibrary(mVisaLibrary);
            if (status == VI_SUCCESS)
            {
                try
                {
                    int instrHnd;
                    int numOfRsrcFound;
                    // find all resource
                    StringBuilder instrResource = new StringBuilder(VI_FIND_BUFLEN);
                    status = AbsIO.viOpenDefaultRM(out defaultRM);
                    if (status == VI_SUCCESS)
                    {
                        // find all instruments.
                        status = AbsIO.viFindRsrc(defaultRM, mDiscoveryFilter, out instrHnd, out numOfRsrcFound, instrResource);
                        if (status == VI_SUCCESS)
                        {
                            // extract logical address from instrument string list.
                            try
                            {
                                // viFindRsrc returns the first match itself; viFindNext only
                                // yields the rest, so the loop starts at index 1.
                                if (string.IsNullOrEmpty(instrResource.ToString()) == false)
                                {
                                    resourceInfo.Add(instrResource.ToString());
                                }

                                // find next instrument
                                for (int index = 1; index < numOfRsrcFound; index++)
                                {
                                    // initialize and claear the resource name
                                    instrResource = new StringBuilder(VI_FIND_BUFLEN);
                                    status = AbsIO.viFindNext(instrHnd, instrResource);
                                    if (status == VI_SUCCESS)
                                    {
                                        if (string.IsNullOrEmpty(instrResource.ToString()) == false)
                                        {
                                            resourceInfo.Add(instrResource.ToString());
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                throw new Exception("Unexpected exception in viFindRsrc() or viFindNext() error", ex);
                            }

                            // Releases the find handle once every match has been read.
                            status = AbsIO.viClose(instrHnd);
                        }

                        // Declared outside the loop and passed by ref, so the value parsed for one
                        // resource carries into the next.
                        short interfaceType = 0;
                        short board = 0;
                        foreach (string instrResourceName in resourceInfo)
                        {
                            string model = "";
                            short slot = 0;
                            short chassis = 0;

                            // Opens each resource with a 100 ms timeout; if it fails, model stays
                            // empty and the module is still kept by CheckModel.
                            status = AbsIO.viOpen(defaultRM, instrResourceName, 0, 100, out instrHnd);
                            if (status == VI_SUCCESS)
                            {
                                try
                                {
                                    board = 0;
                                    status = AbsIO.viParseRsrc(defaultRM, instrResourceName, ref interfaceType, ref board);

                                    // Interface type 7 takes the model from the model name
                                    // attribute; this path never reads slot or chassis, so they
                                    // stay 0.
                                    if (interfaceType == 7)
                                    {
                                        // get model for MXI card
                                        StringBuilder modelName = new StringBuilder(VI_FIND_BUFLEN);
                                        status = AbsIO.viGetAttribute(instrHnd, VI_ATTR_MODEL_NAME, modelName);
                                        if (status == VI_SUCCESS)
                                        {
                                            model = modelName.ToString();
                                        }
                                    }
                                    else
                                    {
                                        // VISA does support PXI attributes other than USB
                                        int vid = 0;
                                        int pid = 0;
                                        status = AbsIO.viGetAttribute(instrHnd, VI_ATTR_MANF_ID, out vid);
                                        if (status == VI_SUCCESS)
                                        {
                                            status = AbsIO.viGetAttribute(instrHnd, VI_ATTR_MODEL_CODE, out pid);
                                        }

                                        if (status == VI_SUCCESS)
                                        {
                                            // Formats as four upper-case hex digits each, for
                                            // example vid 0x15BC and pid 0x133B give "15BC:133B".
                                            string vidpid = string.Format("{0:X4}:{1:X4}", vid, pid);
                                            // Unknown pairs keep the hex text as the model, so
                                            // they can still pass CheckModel.
                                            model = mVidPidToModelMap?.ContainsKey(vidpid) == true ? mVidPidToModelMap[vidpid] : vidpid;
                                        }

                                        // slot
                                        status = AbsIO.viGetAttribute(instrHnd, VI_ATTR_SLOT, out slot);
                                        // if VI_ATTR_SLOT is not least than VI_SUCCESS trying read the attribute second time
                                        // See AgentWrapper error 8338
                                        if (status != VI_SUCCESS || slot <= 0)
                                        {
                                            // A slot of 0 or less, or a failed read, gets one more
                                            // try after 100 ms; a second failure keeps whatever
                                            // was read.
                                            System.Threading.Thread.Sleep(100);
                                            status = AbsIO.viGetAttribute(instrHnd, VI_ATTR_SLOT, out slot);
                                        }

                                        // chassis
                                        status = AbsIO.viGetAttribute(instrHnd, VI_ATTR_PXI_CHASSIS, out chassis);
                                        // same as above with VI_ATTR_SLOT when VI_ATTR_PXI_CHASSIS is not least than VI_SUCCESS trying read the attribute second  time
                                        // See AgentWrapper error 8338
                                        if (status != VI_SUCCESS || chassis <= 0)
                                        {
                                            // Same single retry as the slot, applied to the
                                            // chassis number.
                                            System.Threading.Thread.Sleep(100);
                                            status = AbsIO.viGetAttribute(instrHnd, VI_ATTR_PXI_CHASSIS, out chassis);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    throw new Exception("Unexpected exception in viParseRsrc() or viGetAttribute() error", ex);
                                }

                                status = AbsIO.viClose(instrHnd);
                            }

                            if (CheckModel(model, supportedModels))
                            {
                                Module moduleInfo = new Module();
                                moduleInfo.ResourceName = instrResourceName;
                                moduleInfo.Model = model;

                                // Slot and chassis of 0 or less become empty strings, which
                                // CompareTo then orders as text.
                                if (slot > 0)
                                {
                                    moduleInfo.SlotNo = slot.ToString();
                                }
                                else
                                {
                                    moduleInfo.SlotNo = string.Empty;
                                }

                                if (chassis > 0)
                                {
                                    moduleInfo.ChassisNo = chassis.ToString();
                                }
                                else
                                {
                                    moduleInfo.ChassisNo = string.Empty;
                                }

                                // check for logical address.
                                string logicalAddress = "";
                                try
                                {
                                    StringBuilder resourceClass;
                                    StringBuilder unaliasedName;
                                    StringBuilder la;

                                    resourceClass = new StringBuilder(VI_FIND_BUFLEN);
                                    unaliasedName = new StringBuilder(VI_FIND_BUFLEN);
                                    la = new StringBuilder(VI_FIND_BUFLEN);

                                    board = 0;
                                    short intfNum = 0;
                                    List<string> option = new List<string>();
                                    // The logical address from the extended parse becomes the only
                                    // alias; on failure Alias is an empty list.
                                    status = AbsIO.viParseRsrcEx(defaultRM, instrResourceName, ref board, ref intfNum, resourceClass, unaliasedName, la);
                                    if (status == VI_SUCCESS)
                                    {
                                        logicalAddress = la.ToString();
                                        if (string.IsNullOrEmpty(logicalAddress) == false)
                                        {
                                            option.Add(logicalAddress);
                                        }
                                    }
                                    moduleInfo.Alias = option;
                                }
                                catch (Exception ex)
                                {
                                    throw new Exception("Unexpected exception in viParseRsrcEx()", ex);
                                }

                                mModuleList.Add(moduleInfo);
                            }
                        }

                        // The resource manager is closed only on the success path; an exception
                        // skips it.
                        status = AbsIO.viClose(defaultRM);
                    }
                    else
                    {
                        throw new Exception("Unexpected error from viOpenDefaultRM: " + status.ToString());
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Unexpected exception while finding modules", ex);
                }
                finally
                {
                    status = AbsIO.CloseLibrary();
                }
            }
            else
            {
                throw new Exception("Unable to open AbsIO library with visa: " + mVisaLibrary);
            }

            // Returns through the property so the result is sorted.
            return Modules;
        }

        public void SortModuleListBySlot()
        {
            mModuleList.Sort();
        }

        /// <summary>
        /// An empty model is always accepted, so resources whose attributes could not be read stay
        /// in the list.
        /// </summary>
        private bool CheckModel(string model, List<string> supportedModels)
        {
            bool retVal = false;
            if (model.Length == 0)
            {
                retVal = true;
            }
            else if (supportedModels.Count == 0)
            {
                retVal = true;
            }
            else if (supportedModels.Contains(model))
            {
                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// Default filter for PXI instrument resources; the three-argument constructor overrides
        /// it.
        /// </summary>
        private readonly string mDiscoveryFilter = "PXI?*INSTR";
        private readonly string mVisaLibrary = AbsIO.DefaultLibrary;
    }
}
