/*
 * Holds the player's legal-age status and three legal-document links as a lazily created
 * singleton. Initialize sets the status: if the feature is off in build config or the country
 * check fails, the criteria counts as met. Otherwise a previously stored answer is restored, if
 * there is one. It then fills any still-empty link from build config and runs the completion
 * callback. The status and each link can be written only once; later writes are refused with a
 * logged message.
 */
using System;
using MiniJSON;

namespace Valbezo
{
	public class LegalTermsSystem 
	{
		public LegalTermsSystem()
		{
		}
		
		private static LegalTermsSystem _instance = null;
		/// <summary>
		/// Stays undefined until the first write; the enum keeps the "not yet known" state apart
		/// from a met or not-met answer.
		/// </summary>
		private EAgeCriteria _ageCriteriaStatus = EAgeCriteria.E_AGE_CRITERIA_UNDEFINED;

		private string _sUrlTermsOfService;
		private string _sUrlEULA;
		private string _sUrlPrivacyPolicy;

		public bool IsAgeCriteriaSet
		{
			get { return _ageCriteriaStatus != EAgeCriteria.E_AGE_CRITERIA_UNDEFINED; }
		}

		// Please use this instead of BuildConfigVariables for better encapsulation and control
		public string UrlTermsOfService
		{
			get {
				return _sUrlTermsOfService;
			}
			
			set
			{
				// Write-once: while a non-empty value is held, new assignments are ignored with a
				// warning; a null or empty current value still accepts one.
				if (String.IsNullOrEmpty(_sUrlTermsOfService))
				{
					_sUrlTermsOfService = value;
				}
				else
				{
					ValbezoDebug.LogWarning("[LegalTermsSystem] _sUrlTermsOfService has already been set to: " + _sUrlTermsOfService);
				}
			}
		}
		
		public string UrlEULA
		{
			get {
				return _sUrlEULA;
			}
			
			set
			{
				if (String.IsNullOrEmpty(_sUrlEULA))
				{
					_sUrlEULA = value;
				}
				else
				{
					ValbezoDebug.LogWarning("[LegalTermsSystem] _sUrlEULA has already been set to: " + _sUrlEULA);
				}
			}
		}
		
		public string UrlPrivacyPolicy
		{
			get {
				return _sUrlPrivacyPolicy;
			}
			
			set
			{
				if (String.IsNullOrEmpty(_sUrlPrivacyPolicy))
				{
					_sUrlPrivacyPolicy = value;
				}
				else
				{
					ValbezoDebug.LogWarning("[LegalTermsSystem] _sUrlPrivacyPolicy has already been set to: " + _sUrlPrivacyPolicy);
				}
			}
		}

		// AgeCriteriaMet is used to store the user's age-criteria (13+ or 13-) according to US laws
		// It will be stored on device if the value is set once
		// If read before being set, it will log an error
		public bool AgeCriteriaMet 
		{
			get 
			{
				if (_ageCriteriaStatus == EAgeCriteria.E_AGE_CRITERIA_UNDEFINED) 
				{
					ValbezoDebug.LogError("[LegalTermsSystem] Age Criteria has not been set but you are trying to read it!");
				}
				
				// Before any write this returns false, after logging the error.
				return _ageCriteriaStatus == EAgeCriteria.E_AGE_CRITERIA_MET ? true : false;
			}
			
			set 
			{
				if (_ageCriteriaStatus == EAgeCriteria.E_AGE_CRITERIA_UNDEFINED) 
				{
					_ageCriteriaStatus = (value ? EAgeCriteria.E_AGE_CRITERIA_MET : EAgeCriteria.E_AGE_CRITERIA_NOT_MET);
					// Persisting the answer lets Initialize restore it on the next launch.
					UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.Player, "TermsLegalAgeCriteriaMet", value);
				}
				else 
				{
					ValbezoDebug.LogError("[LegalTermsSystem] Age Criteria has already been set. You cannot change it.");
				}
			}
		}
		
		public static LegalTermsSystem Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new LegalTermsSystem();
				}
				
				return _instance;
			}
		}

		public void Initialize(Action completionAction)
		{
			LegalTermsVisitor legalTermesAge = null;
			bool isLegalTermsAvailable = false;
			// Legal terms apply only when the build flag is on and the local country string ends
			// with "_US", so a value such as "en_US" passes and "en_GB" does not.
			isLegalTermsAvailable = BuildConfigVariables.Instance.GetVariableAsBool("com.valbezo.legalterms.enabled")
					&& PlatformBridge.Instance.GetLocalCountry().EndsWith("_US");

			if (!isLegalTermsAvailable)
			{
				// Because the setter is write-once, running Initialize a second time reaches this
				// line with the status already set and only logs an error.
				AgeCriteriaMet = true;
			}
			else
			{
				bool storedAgeCriteriaMet;
				// With no stored answer the status stays undefined, so reads of AgeCriteriaMet log
				// errors and return false until something sets it.
				if (UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.Player, "TermsLegalAgeCriteriaMet", out storedAgeCriteriaMet))
				{
					AgeCriteriaMet = storedAgeCriteriaMet;
				}
			}

			// Initialize the final things, this might change if legal terms age gets checked
			Action initializeBeforeEnd = () => 
			{                           
				// Links are filled only when still empty, so a value assigned earlier by other
				// code wins over the build-config one.
				if (String.IsNullOrEmpty(UrlEULA))
				{
					UrlEULA = BuildConfigVariables.Instance.GetVariable("valbezo.legalterms.url.eula");
				}
				
				if (String.IsNullOrEmpty(UrlPrivacyPolicy))
				{
					UrlPrivacyPolicy = BuildConfigVariables.Instance.GetVariable("valbezo.legalterms.url.privacy.policy");
				}
				
				if (String.IsNullOrEmpty(UrlTermsOfService))
				{
					UrlTermsOfService = BuildConfigVariables.Instance.GetVariable("valbezo.legalterms.url.terms.of.service");
				}
				
				// Called without a null check; a null completionAction throws here.
				completionAction();
			};

			
			if(legalTermesAge != null)
			{
				legalTermesAge.Initialize(initializeBeforeEnd);
			}
			else
			{
				initializeBeforeEnd();
			}
		}

		private enum EAgeCriteria
		{
		    E_AGE_CRITERIA_UNDEFINED    = 0,
        	E_AGE_CRITERIA_MET          = 1,
        	E_AGE_CRITERIA_NOT_MET      = 2
		};
	}
}
