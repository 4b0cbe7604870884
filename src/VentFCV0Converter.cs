/*
 * Builds a new ordered UDF prescription (DeviceRxData) from a device session's string-keyed UDF
 * prescription values. The two public Convert overloads each take a session, either the last one
 * in a PatientTherapyDeviceData or a SessionInfo cast to SessionInfoV6, and work out a UTC
 * interaction time. They pass the session's mode, model, serial and UDF dictionary to the private
 * Convert. That method resolves the device code and Mode/ModeAttribute through a data-access
 * object taken from the DI context, loads the matching UI prescription definition, and calls
 * TransformUDFRxtoDeviceRx. The transform writes one setting for each display setting in that
 * definition, taking values from the UDF, the patient's previous prescription or the definition's
 * own value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Encore.DAL.Interface.Prescription;
using Encore.DataContainers;
using Encore.DataContainers.Prescription;
using Encore.DI;
using Encore.Utilities;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.PSTD.V6;
using Encore.BL.DeviceDefinition.Parser;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD;


namespace Encore.BL.PrescriptionConversion
{
	/// <summary>
	/// Implements IUDFToRxConverter; it keeps no state between calls, so every result is built
	/// fresh from the arguments.
	/// </summary>
	internal class VentFCV0Converter:IUDFToRxConverter
	{
		public DeviceRxData Convert(int patientID, PatientTherapyDeviceData ptd,DeviceRxData patientsPreviousRx, double timeZoneOffSet)
		{
			// LastOrDefault yields a default pair when there are no sessions. Its Value is then
			// null, and null is returned.
			KeyValuePair<DateTime, TherapySession> lastSession = ptd.Sessions.Sessions.LastOrDefault();
			if (lastSession.Value == null)
			{
				return null;
			}
			// Key.Date drops the time of day, so the interaction time is midnight of the session's
			// date, shifted to UTC by the offset.
			DateTime interactionTime = Utility.ToUTCTime(lastSession.Key.Date, timeZoneOffSet);
			return Convert(patientID, patientsPreviousRx, interactionTime, lastSession.Value.TherapyMode, ptd.ModelNumber, ptd.SerialNumber,lastSession.Value.Prescription);
		}

		public DeviceRxData Convert(int patientID, SessionInfo sessionInfo, DeviceRxData patientsPreviousRx, double timeZoneOffSet)
		{
			// Any SessionInfo that is not a SessionInfoV6 makes these casts throw
			// InvalidCastException. Unlike the other overload, the full EndTime is kept, including
			// its time of day.
			DateTime interactionTime = Utility.ToUTCTime(((SessionInfoV6)sessionInfo).EndTime, timeZoneOffSet);
			return Convert(patientID, patientsPreviousRx, interactionTime, ((SessionInfoV6)sessionInfo).TherapyMode, ((SessionInfoV6)sessionInfo).DeviceModelNumber, ((SessionInfoV6)sessionInfo).DeviceSerialNumber, ((SessionInfoV6)sessionInfo).Prescription);
		}




		/// <summary>
		/// Returns null when the UDF dictionary is empty or the model number maps to no device
		/// code; otherwise returns a new prescription and never the previous one.
		/// </summary>
		private DeviceRxData Convert(int patientID, DeviceRxData patientsPreviousRx, DateTime interactionTime, TherapyModes therapyMode, string modelNumber, string serialNumber, Dictionary<string, string> udfPrescription)
		{
			// Slot 0 of the previous prescription's settings must exist, because the transform
			// indexes DeviceRxSettings[0] for its fallbacks. This runs before the null returns
			// below, so a caller's empty previous prescription can gain a prescription even when
			// nothing is converted.
			if(patientsPreviousRx == null)
			{
				patientsPreviousRx = new DeviceRxData();
				patientsPreviousRx.CreatePrescription();
			}
			else if(patientsPreviousRx.DeviceRxSettings.Count == 0)
			{
				patientsPreviousRx.CreatePrescription();
			}

			if(udfPrescription.Count == 0)
			{
				return null ;
			}

			// The cast throws if the object registered under this name does not implement
			// IDeviceSupportDataAccess.
			IDeviceSupportDataAccess rxDAL = (IDeviceSupportDataAccess)DIContext.GetObject("DeviceSupportDataAccess");
			string deviceCode = rxDAL.GetDeviceCodeFromUnitModelNumber(modelNumber);

			if(string.IsNullOrEmpty(deviceCode))
			{
				return null;
			}

			// The therapy mode is mapped to a UnitModes value, and its integer value is the
			// database id used to look up mode and attribute.
			UnitModes unitmode = TherapyModeUtilities.MapTherapyModes(therapyMode);
			string mode, modeAttribute;
			rxDAL.GetModeAndModeAttributeFromDBID((int)unitmode, out mode, out modeAttribute);

			DeviceRxData rxData = new DeviceRxData();
			rxData.CreatePrescription();

			rxData.PatientID = patientID;
			// Mode and ModeAttribute go into slot 0 before the transform adds the definition's
			// settings to the same slot.
			DeviceRxSetting modeSetting = new DeviceRxSetting("Mode", typeof(string), mode);
			DeviceRxSetting modeAttributeSetting = new DeviceRxSetting("ModeAttribute", typeof(string), modeAttribute);
			rxData.DeviceRxSettings[0].Add(modeSetting.ID, modeSetting);
			rxData.DeviceRxSettings[0].Add(modeAttributeSetting.ID, modeAttributeSetting);
			rxData.Device = deviceCode;
			rxData.InteractionTime = interactionTime;
			rxData.CircuitType = "NA"; //Set NA for UDF since there is no place to know about circuit type
			rxData.PrescriptionType = PrescriptionTypes.UDF;
			rxData.RxState = PrescriptionState.Ordered;
			rxData.Equipment.SerialNumber = serialNumber;
			// The definition is chosen by device code, a fixed "NA" circuit, mode and attribute;
			// its display groups decide which settings the new prescription will hold.
			DeviceUIPrescriptionDefinition uiDefintion = DeviceDefinitionUtilities.GetDeviceDefinition(typeof(DeviceDefinitionBO), deviceCode, "NA", mode, modeAttribute);	
			TransformUDFRxtoDeviceRx(udfPrescription, uiDefintion, patientsPreviousRx, rxData);

			return rxData;
		}


		/// <summary>
		/// Every display setting produces exactly one new setting, even when its value stays null.
		/// Missing UDF keys are handled in three ways: left null (for example CPAP), filled from
		/// the definition's value (RiseTimeLock, RiseTimeSetting, HumidifierSetting), or filled
		/// from the previous prescription and then the definition's value (RampStartPressure and
		/// the default case).
		/// </summary>
		private void TransformUDFRxtoDeviceRx(Dictionary<string, string> udfPrescription,DeviceUIPrescriptionDefinition uiDefintion,DeviceRxData patientsPreviousRx,DeviceRxData newRxData)
		{
			foreach(DeviceDisplaySettingGroup group in uiDefintion.DisplaySettingsGroups.Values)
			{
				foreach(DeviceDisplaySetting displaySeting in group.DisplaySettings)
				{
					DeviceRxSetting newsetting = new DeviceRxSetting();
					newsetting.ID = displaySeting.Id;
					newsetting.ValueType = displaySeting.ValueType;
					newsetting.CurrentValue = null;
					string id = displaySeting.Id;

					// UDF keys differ from setting IDs, for example setting "CPAP" reads UDF key
					// "CPAPPressure".
					switch(id)
					{
						case "CPAP":
							{
								string cpapValue;
								if(udfPrescription.TryGetValue("CPAPPressure", out cpapValue))
								{
									// Parsing uses the invariant culture, so "12.5" gives 12.5m on
									// any machine. A malformed value throws FormatException, and
									// the whole conversion fails.
									newsetting.CurrentValue = System.Convert.ToDecimal(cpapValue, CultureInfo.InvariantCulture);
								}
							}
							break;
						case "IPAP":
							{
								string ipapValue;
								if(udfPrescription.TryGetValue("IPAPPressure", out ipapValue))
								{
									newsetting.CurrentValue = System.Convert.ToDecimal(ipapValue, CultureInfo.InvariantCulture);
								}
							}
							break;
						case "EPAP":
							{
								string epapValue;
								if(udfPrescription.TryGetValue("EPAPPressure", out epapValue))
								{
									newsetting.CurrentValue = System.Convert.ToDecimal(epapValue, CultureInfo.InvariantCulture);
								}
							}
							break;
						case "BreathRate":
							{
								string breathRateValue;
								if(udfPrescription.TryGetValue("BreathRate", out breathRateValue))
								{
									// Integer parsing: "14" gives 14, while "14.5" throws
									// FormatException.
									newsetting.CurrentValue = System.Convert.ToInt32(breathRateValue, CultureInfo.InvariantCulture);
								}
							}
							break;
						case "TimedInspiration":
							{
								string inspTime;
								if(udfPrescription.TryGetValue("InspiratoryTime", out inspTime))
								{
									newsetting.CurrentValue = System.Convert.ToDecimal(inspTime, CultureInfo.InvariantCulture);
								}
							}
							break;
						case "TidalVolume":
							{
								string tidalvol;
								if(udfPrescription.TryGetValue("TargetTidalVolume", out tidalvol))
								{
									newsetting.CurrentValue = System.Convert.ToInt32(tidalvol, CultureInfo.InvariantCulture);
								}
							}
							break;
						case "MaxIPAP":
							{
								string maxIpap;
								if(udfPrescription.TryGetValue("IPAPMaxPressure", out maxIpap))
								{
									newsetting.CurrentValue = System.Convert.ToDecimal(maxIpap, CultureInfo.InvariantCulture);
								}
							}
							break;
						case "MinIPAP":
							{
								string minIpap;
								if(udfPrescription.TryGetValue("IPAPMinPressure", out minIpap))
								{
									newsetting.CurrentValue = System.Convert.ToDecimal(minIpap, CultureInfo.InvariantCulture);
								}
							}
							break;
						// Derived from the "RampTime" key. "Disabled" in any letter case gives 0,
						// and any other value, such as "15", gives 1.
						case "RampEnabled":
							{
								string rampEnabled;
								if(udfPrescription.TryGetValue("RampTime", out rampEnabled))
								{
									if(string.Equals(rampEnabled, "Disabled",StringComparison.OrdinalIgnoreCase))
									{
										newsetting.CurrentValue = 0;
									}
									else
									{
										newsetting.CurrentValue = 1;// default state
									}
								}
							}
							break ;
						case "RampTime":
							{
								string ramptime;
								if(udfPrescription.TryGetValue("RampTime", out ramptime))
								{
									// When the ramp is disabled, the ramp time is carried over
									// from the previous prescription, or taken from the
									// definition, instead of being cleared. Otherwise "20" becomes
									// 20.
									if(string.Equals(ramptime, "Disabled",StringComparison.OrdinalIgnoreCase))
									{
										if(patientsPreviousRx.DeviceRxSettings[0].ContainsKey(displaySeting.Id))
										{
											newsetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0][displaySeting.Id].CurrentValue;
										}
										else
										{
											newsetting.CurrentValue = displaySeting.CurrentValue;
										}
									}
									else
									{
										newsetting.CurrentValue = System.Convert.ToInt32(ramptime, CultureInfo.InvariantCulture);
									}
								}
							}
							break ;
						case "RampStartPressure":
							{
								string startPressure;
								if(udfPrescription.TryGetValue("RampStartPressure", out startPressure))
								{
									newsetting.CurrentValue = System.Convert.ToDecimal(startPressure, CultureInfo.InvariantCulture);
								}
								else
								{
									// A missing start pressure is taken from the previous
									// prescription first, then from the definition's value.
									if(patientsPreviousRx.DeviceRxSettings[0].ContainsKey(displaySeting.Id))
									{
										newsetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0][displaySeting.Id].CurrentValue;
									}
									else
									{
										newsetting.CurrentValue = displaySeting.CurrentValue;
									}
								}
							}
							break ;
						case "RiseTimeLock":
							{
								string risetimelock;
								if(udfPrescription.TryGetValue("RiseTimeLock", out risetimelock))
								{
									int risetimelockValue = System.Convert.ToInt32(risetimelock,CultureInfo.InvariantCulture);
									// Any nonzero integer, for example "2", collapses to 1; a
									// missing key falls back to the definition's value, not the
									// previous prescription.
									if(risetimelockValue == 0)
									{
										newsetting.CurrentValue = 0;
									}
									else //Assuming default value is 1
									{
										newsetting.CurrentValue = 1;
									}
								}
								else
								{
									newsetting.CurrentValue = displaySeting.CurrentValue;
								}
								
							}
							break ;
						case "BiFlexLock":
							{
								string biFlexLock;
								if(udfPrescription.TryGetValue("FlexComfortLock", out biFlexLock))
								{
									int biFlexLockValue = System.Convert.ToInt32(biFlexLock,CultureInfo.InvariantCulture);
									// Same 0/1 collapse as RiseTimeLock, but a missing
									// "FlexComfortLock" key leaves the value null.
									if(biFlexLockValue == 0)
									{
										newsetting.CurrentValue = 0;
									}
									else //Assuming default value is 1
									{
										newsetting.CurrentValue = 1;
									}
								}
							}
							break ;
						case "BiFlexSetting":
							{
								string biFlex;
								if(udfPrescription.TryGetValue("FlexComfort", out biFlex))
								{
									newsetting.CurrentValue = System.Convert.ToInt32(biFlex,CultureInfo.InvariantCulture);
								}
							}
							break ;
						case "RiseTimeSetting":
							{
								string risetime;
								if(udfPrescription.TryGetValue("RiseTime", out risetime))
								{
									newsetting.CurrentValue = System.Convert.ToInt32(risetime,CultureInfo.InvariantCulture);
								}
								else
								{
									newsetting.CurrentValue = displaySeting.CurrentValue;
								}
							}
							break ;
						case "HumidifierSetting":
							{
								string humidifySetting;
								// This UDF key contains a space, unlike the other keys.
								if(udfPrescription.TryGetValue("Humidifier Setting", out humidifySetting))
								{
									newsetting.CurrentValue = System.Convert.ToInt32(humidifySetting,CultureInfo.InvariantCulture);
								}
								else
								{
									newsetting.CurrentValue = displaySeting.CurrentValue;
								}
							}
							break ;
						case "DisconnectAlarm":
							{
								string disconnectAlarm;
								if(udfPrescription.TryGetValue("PatientDisconnectAlarm", out disconnectAlarm))
								{
									// "OFF" in any letter case gives 0, and any other value is
									// parsed as an integer, so "5" gives 5. This parse uses the
									// current culture, not the invariant culture used elsewhere.
									if(string.Equals(disconnectAlarm, "OFF",StringComparison.OrdinalIgnoreCase))
									{
										newsetting.CurrentValue = 0;
									}
									else
									{
										newsetting.CurrentValue = System.Convert.ToInt32(disconnectAlarm);
									}
								}
							}
							break ;
						case "ApneaAlarm":
							{
								string apneaAlarm;
								if(udfPrescription.TryGetValue("ApneaAlarm", out apneaAlarm))
								{
									// Same OFF-or-integer rule as DisconnectAlarm.
									if(string.Equals(apneaAlarm, "OFF",StringComparison.OrdinalIgnoreCase))
									{
										newsetting.CurrentValue = 0;
									}
									else
									{
										newsetting.CurrentValue = System.Convert.ToInt32(apneaAlarm);
									}
								}
							}
							break ;
						case "LowMinuteVentilationAlarm":
							{
								string lowMinuteVentilationAlarm;
								if(udfPrescription.TryGetValue("LowMinuteVentilationAlarm", out lowMinuteVentilationAlarm))
								{
									// Same OFF-or-integer rule; a non-numeric value other than
									// "OFF" throws FormatException.
									if(string.Equals(lowMinuteVentilationAlarm, "OFF",StringComparison.OrdinalIgnoreCase))
									{
										newsetting.CurrentValue = 0;
									}
									else
									{
										newsetting.CurrentValue = System.Convert.ToInt32(lowMinuteVentilationAlarm);
									}
								}
							}
							break ;
						default:
							
							// Settings not named above never read the UDF. They copy the previous
							// prescription's value if slot 0 has that ID, otherwise the
							// definition's value.
							if(patientsPreviousRx.DeviceRxSettings[0].ContainsKey(displaySeting.Id))
							{
								newsetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0][displaySeting.Id].CurrentValue;
							}
							else
							{
								newsetting.CurrentValue = displaySeting.CurrentValue;
							}
							break ;

					}

					// Every new setting goes into slot 0, the slot created by CreatePrescription
					// in Convert.
					newRxData.DeviceRxSettings[0].Add(newsetting.ID, newsetting);
				}
			}
		}
	}
}
