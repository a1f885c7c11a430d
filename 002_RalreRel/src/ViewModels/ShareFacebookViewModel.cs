/*
 * Forwards text to be shared on Facebook to the ISocialContentManager resolved through
 * DependencyService, and completes when that share request finishes.
 */
using System;
using System.Threading.Tasks;

using RalreRel.Services;

using Xamarin.Forms;

namespace RalreRel.ViewModels
{
    public class ShareFacebookViewModel
    {
        public ShareFacebookViewModel()
        {
        }

        public async Task RequestShareOnFacebook(string parText)
        {
            ISocialContentManager _contentManager = DependencyService.Get<ISocialContentManager>();
            await _contentManager.RequestShareDatasOnFacebook(parText);
        }
    }
}
