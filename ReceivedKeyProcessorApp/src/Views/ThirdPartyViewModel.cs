using CommunityToolkit.Mvvm.ComponentModel;

namespace ReceivedKeyProcessorApp.Views
{
    /// <summary>
    /// ViewModel for the ThirdPartyComponentsWindow. Its component list is also the table that
    /// App.PrintThirdPartyComponents prints for --third-party.
    /// </summary>
    public partial class ThirdPartyViewModel : ObservableObject
    {
        /// <summary>
        /// Each tuple is read by position: Item1 package, Item2 version, Item3 license, Item4
        /// author, Item5 country. Adding a column means adding it to every tuple and to the Select
        /// below. The license column also chooses the license text, so it must be spelled exactly
        /// as GetLicenseText matches it.
        /// </summary>
        public List<ThirdPartyComponent> Components { get; } = new[]
        {
            ( "CommunityToolkit.Mvvm", "8.3.2", "MIT", "Microsoft, .NET Foundation", "United States" ),
            ( "CommunityToolkit.WinUI.Notifications", "7.1.2", "MIT", "Microsoft, .NET Foundation", "United States" ),
            ( "coverlet.collector", "6.0.2", "MIT", ".NET Foundation", "United States" ),
            ( "DocumentFormat.OpenXml", "3.2.0", "MIT", "Microsoft, .NET Foundation", "United States" ),
            ( "Google.Protobuf", "3.31.1", "BSD-3-Clause", "Google Inc.", "United States" ),
            ( "MahApps.Metro", "2.4.10", "MIT", "Jan Karger (punker76)", "Germany" ),
            ( "MahApps.Metro.IconPacks", "5.0.0", "MIT", "Jan Karger (punker76)", "Germany" ),
            ( "Moq", "4.20.72", "BSD-3-Clause", "Daniel Cazzulino (kzu)", "Argentina" ),
            ( "MSTest.TestAdapter", "3.1.1", "MIT", "Microsoft", "United States" ),
            ( "MSTest.TestFramework", "3.1.1", "MIT", "Microsoft", "United States" ),
            ( "morelinq", "4.3.0", "Apache-2.0", "Arnout Engelen (raboof)", "Netherlands" ),
            ( "Newtonsoft.Json", "13.0.3", "MIT", "James Newton-King", "Singapore" ),
            ( "NullFX.CRC", "1.1.10", "MIT", "Steve Whitley", "Unknown" ),
            ( "System.ComponentModel.Annotations", "5.0.0", "MIT", "Microsoft, .NET Foundation", "United States" ),
            ( "System.Drawing.Common", "8.0.8", "MIT", "Microsoft, .NET Foundation", "United States" ),
            ( "xunit", "2.9.2", "Apache-2.0", "xunit, .NET Foundation", "United States" ),
            ( "xunit.runner.visualstudio", "2.8.2", "Apache-2.0", "xunit, .NET Foundation", "United States" ),
        }.Select(c => new ThirdPartyComponent
        {
            Package = c.Item1,
            Version = c.Item2,
            License = c.Item3,
            Author = c.Item4,
            Country = c.Item5,
            LicenseText = GetLicenseText(c.Item3, c.Item4),
        }).ToList();

        /// <summary>
        /// The row that a double-click opens in the ThirdPartyLicenseDialog.
        /// </summary>
        [ObservableProperty]
        private ThirdPartyComponent? selectedComponent;

        private static string GetLicenseText(string license, string author) => $"Copyright (c) {author}\n\n" + license switch
        {
            "MIT" => """
                Permission is hereby granted, free of charge, to any person obtaining a copy of this software and associated documentation files (the "Software"), to deal in the Software without restriction, including without limitation the rights to use, copy, modify, merge, publish, distribute, sublicense, and/or sell copies of the Software, and to permit persons to whom the Software is furnished to do so, subject to the following conditions:

                The above copyright notice and this permission notice shall be included in all copies or substantial portions of the Software.

                THE SOFTWARE IS PROVIDED "AS IS", WITHOUT WARRANTY OF ANY KIND, EXPRESS OR IMPLIED, INCLUDING BUT NOT LIMITED TO THE WARRANTIES OF MERCHANTABILITY, FITNESS FOR A PARTICULAR PURPOSE AND NONINFRINGEMENT. IN NO EVENT SHALL THE AUTHORS OR COPYRIGHT HOLDERS BE LIABLE FOR ANY CLAIM, DAMAGES OR OTHER LIABILITY, WHETHER IN AN ACTION OF CONTRACT, TORT OR OTHERWISE, ARISING FROM, OUT OF OR IN CONNECTION WITH THE SOFTWARE OR THE USE OR OTHER DEALINGS IN THE SOFTWARE.
                """,
            "BSD-3-Clause" => """
                Redistribution and use in source and binary forms, with or without modification, are permitted provided that the following conditions are met:

                1. Redistributions of source code must retain the above copyright notice, this list of conditions and the following disclaimer.

                2. Redistributions in binary form must reproduce the above copyright notice, this list of conditions and the following disclaimer in the documentation and/or other materials provided with the distribution.

                3. Neither the name of the copyright holder nor the names of its contributors may be used to endorse or promote products derived from this software without specific prior written permission.

                THIS SOFTWARE IS PROVIDED BY THE COPYRIGHT HOLDERS AND CONTRIBUTORS "AS IS" AND ANY EXPRESS OR IMPLIED WARRANTIES, INCLUDING, BUT NOT LIMITED TO, THE IMPLIED WARRANTIES OF MERCHANTABILITY AND FITNESS FOR A PARTICULAR PURPOSE ARE DISCLAIMED. IN NO EVENT SHALL THE COPYRIGHT HOLDER OR CONTRIBUTORS BE LIABLE FOR ANY DIRECT, INDIRECT, INCIDENTAL, SPECIAL, EXEMPLARY, OR CONSEQUENTIAL DAMAGES (INCLUDING, BUT NOT LIMITED TO, PROCUREMENT OF SUBSTITUTE GOODS OR SERVICES; LOSS OF USE, DATA, OR PROFITS; OR BUSINESS INTERRUPTION) HOWEVER CAUSED AND ON ANY THEORY OF LIABILITY, WHETHER IN CONTRACT, STRICT LIABILITY, OR TORT (INCLUDING NEGLIGENCE OR OTHERWISE) ARISING IN ANY WAY OUT OF THE USE OF THIS SOFTWARE, EVEN IF ADVISED OF THE POSSIBILITY OF SUCH DAMAGE.
                """,
            // Apache-2.0 is the only other licence in the list; its text is the notice that the
            // licence gives for applying it.
            _ => """
                Licensed under the Apache License, Version 2.0 (the "License"); you may not use this file except in compliance with the License. You may obtain a copy of the License at

                    http://www.apache.org/licenses/LICENSE-2.0

                Unless required by applicable law or agreed to in writing, software distributed under the License is distributed on an "AS IS" BASIS, WITHOUT WARRANTIES OR CONDITIONS OF ANY KIND, either express or implied. See the License for the specific language governing permissions and limitations under the License.
                """,
        };
    }
}
