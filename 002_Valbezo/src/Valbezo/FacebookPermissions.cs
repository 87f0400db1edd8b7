/*
 * Keeps a local list of granted Facebook permission names and makes sure requested read and
 * publish permissions are present before running a caller's handler. GetPermissions fills the list
 * from "me/permissions". ManagePermissions compares the list with what is required, requests the
 * missing names through FacebookSystem Login (read first, then publish) and adds them to the list
 * on success. While one request is waiting on the login dialog, any later request sharing a
 * required name is held in _permissionStack. Each answer from the dialog, success or error,
 * re-checks that stack and re-runs the held requests whose names no longer overlap a pending
 * approval.
 */
using System;
using System.Collections.Generic;
using MiniJSON;

namespace Valbezo
{	
	public class FacebookPermissions
	{
		/// <remarks>
		/// https://developers.facebook.com/docs/facebook-login/permissions/
		/// </remarks>

		private List<string> _permissions = new List<string>();
		public List<string> Permissions
		{
			get
			{
				return _permissions;
			}
		}
		
		public void GetPermissions(Action completionHandler)
		{
			// Without a token, the method returns and completionHandler is not called.
			if (string.IsNullOrEmpty(FacebookSystem.Instance.AccessToken))
			{
                ValbezoDebug.Log("[Facebook][GetPermissions] You must retrieve the user access token before getting permissions");
				return;
			}

			string path = "me/permissions";

			FacebookSystem.Instance.API(path, ValbezoHttpMethod.GET, null, (ValbezoFBResult result) =>
				{
					PermissionsCompletionHandler(result);

					if (completionHandler != null)
					{
						completionHandler();
					}
				});
		}
		 
		/// <summary>
		/// For each entry object in "data", every key whose value prints as "1" is added as a
		/// permission name. Names are appended without clearing or de-duplicating, so repeated
		/// calls can list a name twice, which does not affect Contains checks.
		/// </summary>
		private void PermissionsCompletionHandler(ValbezoFBResult result)
		{
			if (result.Error != null)
			{
                ValbezoDebug.LogWarning("[Facebook] PermissionsCompletionHandler: error" + result.Error);
				return;
			}
					
			object obj = Json.Deserialize(result.Text);
			
			if (obj != null && obj is Dictionary<string, object>)
			{
				List<object> data = (List<object>)((Dictionary<string, object>)obj)["data"];
				if (data != null)
				{
					foreach (object entry in data)
					{
						if (entry.GetType() == typeof(Dictionary<string, object>))
						{
							foreach (var permission in((Dictionary<string, object>)entry))
							{
								
								if ("1".Equals(permission.Value.ToString()))
								{
                                    ValbezoDebug.Log("[Facebook] Permissions found: " + permission);
									_permissions.Add(permission.Key);
								}
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// A null array counts as requiring nothing, since GetMissingPermissions returns an empty
		/// array for it.
		/// </summary>
		private bool NeedsNewPermissionsApproval(string[] requiredReadPermissions, string[] requiredPublishPermissions)
		{
			string[] missingReadPermissions = GetMissingPermissions(requiredReadPermissions);
			string[] missingPublishPermissions = GetMissingPermissions(requiredPublishPermissions);
			return missingReadPermissions.Length + missingPublishPermissions.Length > 0;
		}
		
		//permission stacking
		
		private void NewPermissionsArrived(WaitingPermission arrival)
		{
			// arrival is the entry added for this request (struct equality, same id).
			_permissionApprovalList.Remove(arrival);

			//if A needs approval because of: B, C, D,AND E
			//STEP 1, B,approved
			//STEP 2, C,approved ... now it's time, or not, to process A,since all the required permissions are granted. Nevertheless, maybe we don't have all permissions yet
			//STEP 3, E, approved ... now is time to process A, since all the missing permissions has been granted.
			_permissionStack.RemoveAll(waiting =>
			                           {
				// A held request is re-run through ManagePermissions, not completed directly. It
				// may therefore still ask for names that the answered approval did not grant, or
				// be held again.
				if (!IsAlreadyWaitingOnePermissionInIt(waiting.requiredReadPermissions, waiting.requiredPublishPermissions)) //means all the missing permissions has been granted.
				{
					ManagePermissions(waiting.requiredReadPermissions, waiting.requiredPublishPermissions, waiting.completionHandler, waiting.errorHandler);
					return true; //remove from stack
				}
				return false;
			});
		}


		/// <summary>
		/// Shared by every instance and pre-incremented, so the first id is 1. The id keeps two
		/// otherwise equal entries distinct for List.Remove.
		/// </summary>
		static private int _lastWaitingPermissionId = 0;
		private struct WaitingPermission
		{
			public int id;
			public string[] requiredReadPermissions;
			public string[] requiredPublishPermissions;
			public Action completionHandler;
			public Action<string> errorHandler;
			public WaitingPermission(string[] inRequiredReadPermissions, string[] inRequiredPublishPermissions, Action inCompletionHandler, Action<string> inErrorHandler)
			{
					id = FacebookPermissions._lastWaitingPermissionId += 1;
					requiredReadPermissions = inRequiredReadPermissions;
					requiredPublishPermissions = inRequiredPublishPermissions;
					completionHandler = inCompletionHandler;
					errorHandler = inErrorHandler;
			}
		};
		
		/// <summary>
		/// _permissionApprovalList holds requests whose login dialog is open. _permissionStack
		/// holds requests deferred because they overlap one of them.
		/// </summary>
		private List<WaitingPermission> _permissionStack = new List<WaitingPermission>();
		private List<WaitingPermission> _permissionApprovalList = new List<WaitingPermission>();
		
		/// <summary>
		/// Compares read names only with pending read names and publish names only with pending
		/// publish names. It uses the full required lists, not just the missing ones. Example: a
		/// pending read {"user_likes"} and a new read {"email","user_likes"} give true.
		/// </summary>
		private bool IsAlreadyWaitingOnePermissionInIt(string[] requiredReadPermissions, string[] requiredPublishPermissions)
		{
			foreach(var waitingPermission in _permissionApprovalList)
			{
				if(requiredReadPermissions != null && waitingPermission.requiredReadPermissions != null)
				{
					foreach(var requiredReadPermission in requiredReadPermissions)
					{
						int indexFound = System.Array.IndexOf(waitingPermission.requiredReadPermissions, requiredReadPermission);
						if(indexFound != -1)
						{
							return true;
						}
					}

				}
				
				if(requiredPublishPermissions != null && waitingPermission.requiredPublishPermissions != null)
				{
					foreach(var requiredPublishPermission in requiredPublishPermissions)
					{
						int indexFound = System.Array.IndexOf(waitingPermission.requiredPublishPermissions, requiredPublishPermission);
						if(indexFound != -1)
						{
							return true;
						}
					}
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Has three outcomes: run completionHandler at once when nothing is missing, hold the
		/// request when it overlaps a pending one, or open a new approval.
		/// </summary>
		public void ManagePermissions(string[] requiredReadPermissions, string[] requiredPublishPermissions, Action completionHandler, Action<string> errorHandler)
		{
			if (NeedsNewPermissionsApproval(requiredReadPermissions, requiredPublishPermissions))//if the new permissions need user response
			{		
				if(IsAlreadyWaitingOnePermissionInIt(requiredReadPermissions, requiredPublishPermissions))
				{
					//this means this permissions will be triggered in the next one.
					var waiting = new WaitingPermission(requiredReadPermissions, requiredPublishPermissions, completionHandler, errorHandler);
                    ValbezoDebug.Log("[Facebook][ManagePermissions] Missing permissions but already asking for some of them, stacking the request. Id: " + waiting.id);
					_permissionStack.Add(waiting);
					
				}else{
					var approval = new WaitingPermission(requiredReadPermissions, requiredPublishPermissions, completionHandler, errorHandler);
					_permissionApprovalList.Add (approval);
				
					// NewPermissionsArrived runs before this request's own handler, so held
					// requests are re-evaluated first.
					GetNewPermissionsApproval(requiredReadPermissions, requiredPublishPermissions,
					() =>
					{
						NewPermissionsArrived(approval);
						
						if (completionHandler != null)
						{
							completionHandler();
						}	
					},
					(result) =>
					{
						NewPermissionsArrived(approval);
						
						if (errorHandler != null)
						{
							errorHandler(result);
						}	
					});
				}
			}else{
				//no need
				if (completionHandler != null)
				{
					completionHandler();
				}
			}
		}
		
		/// <summary>
		/// Publish names are requested only after the read request succeeds, so a read error skips
		/// the publish step. The handlers are called without null checks here, and
		/// ManagePermissions always passes non-null lambdas.
		/// </summary>
		private void GetNewPermissionsApproval(string[] requiredReadPermissions, string[] requiredPublishPermissions, Action completionHandler, Action<string> errorHandler)
		{
			string[] missingReadPermissions = GetMissingPermissions(requiredReadPermissions);
			string[] missingPublishPermissions = GetMissingPermissions(requiredPublishPermissions);
			
			// Request new read permissions
			if (missingReadPermissions.Length > 0)
			{
				RequestNewPermissions(missingReadPermissions, (ValbezoFBResult result) =>
				{
					if (result.Error == null)
					{
						for (int i = 0; i < missingReadPermissions.Length; i++)
						{
							// The granted names are added from the request, not re-read from
							// "me/permissions".
							_permissions.Add(missingReadPermissions[i]); 
						}

						if (missingPublishPermissions.Length > 0)
						{
							// Request new publish permissions
							RequestNewPermissions(missingPublishPermissions, (ValbezoFBResult result2) =>
							{
								if (result2.Error == null)
								{
									for (int i = 0; i < missingPublishPermissions.Length; i++)
									{
										_permissions.Add(missingPublishPermissions[i]); 
									}
									completionHandler();
								}
								else
								{
									errorHandler("[Facebook][RequestNewPublishPermissions] failed. Error : " + result2.Error);
								}
							});
						}
						else
						{
							completionHandler();
						}
					}
					else
					{
						errorHandler("[Facebook][RequestNewReadPermissions] failed. Error : " + result.Error);
					}
				});
			}
			else if (missingPublishPermissions.Length > 0)
			{
				// Request new publish permissions
				RequestNewPermissions(missingPublishPermissions, (ValbezoFBResult result) =>
				{
					if (result.Error == null)
					{
						for (int i = 0; i < missingPublishPermissions.Length; i++)
						{
							_permissions.Add(missingPublishPermissions[i]); 
						}
						completionHandler();
					}
					else
					{
						errorHandler("[Facebook][RequestNewPublishPermissions] failed. Error : " + result.Error);
					}

				});
			}
			else
			{
				completionHandler();
			}
		}
		
		private string[] GetMissingPermissions(string[] requiredPermissions)
		{
			var missingPermissions = new List<string>();
			if (requiredPermissions != null)
			{
				foreach (string requiredPerm in requiredPermissions)
				{
					if (!this.Permissions.Contains(requiredPerm))
					{
						missingPermissions.Add(requiredPerm); 
					}
				}
			}
			return missingPermissions.ToArray();
		}
		
		/// <summary>
		/// Joins names with a trailing comma: {"email","user_likes"} becomes "email,user_likes,",
		/// which is passed to Login as the scope.
		/// </summary>
		private void RequestNewPermissions(string[] requiredPermissions, ValbezoFacebookDelegate completionHandler)
		{			
			string requiredPermissionsStr = string.Empty;
			
			foreach (string perm in requiredPermissions)
			{
				requiredPermissionsStr += perm + ",";
			}
			
			FacebookSystem.Instance.Login(requiredPermissionsStr, completionHandler);
		}

		/// <summary>
		/// Reflects only the local list built by GetPermissions and by successful approvals.
		/// </summary>
		public bool IsPermissionAvailable(string perm)
		{
			return _permissions.Contains(perm);
		}
	}
}
