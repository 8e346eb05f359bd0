/*
 * A button for one share destination: Populate stores the name, and Share hands it to
 * SocialShareManager.ShareWith.
 */
using UnityEngine;
using UnityEngine.UI;


    public class ShareDestinationButton : MonoBehaviour
    {


        public Text destinationText;
        public Image destinationImage;
	

        private string shareDestination;

        public void Populate(string destination)
        {

            // The label keeps the provider's casing while the stored key is lowercased, so
            // "Facebook" is shown but "facebook" is passed to ShareWith.
            shareDestination = destination.ToLower();
            destinationText.text = destination;


        }

        public void Share()
        {
            SocialShareManager.Instance.ShareWith(shareDestination);
        }
    }
