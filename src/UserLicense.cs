/*
 * Serializable record of the user's license: email, serial, trial flag and trial start time, all
 * fixed at construction.
 */
using System;

[System.Serializable]
public class UserLicense {
	public UserLicense(string email, string serial, bool isTrial, DateTime startTrialTime) {
		Email = email;
		Serial = serial;
		IsTrial = isTrial;
		StartTrialTime = startTrialTime;
	}

	public string Email { get; private set; }
	public string Serial { get; private set; }
	public bool IsTrial { get; private set; }
	public DateTime StartTrialTime { get; private set; }
}
