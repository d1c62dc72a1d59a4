/*
 * Collects a player name from a text field, checks it, and passes it to the story. OnEnable
 * connects the field's submit and value-changed events and the button's click to OnNameSubmit and
 * OnInputUpdate. Start clears the field and calls Focus, which gives the field keyboard focus and
 * refreshes the button. OnNameSubmit rejects blank input and locks both controls. It then rates a
 * lowered, space-free copy of the name as valid, as a reserved character name, or as inappropriate
 * by a combined regex, and inappropriate wins. Finally it runs the optional callback, stores the
 * trimmed name and chooses the story choice whose index equals the rating.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// MonoBehaviour that needs both serialized references assigned in the Inspector; every handler
/// dereferences them without a null check.
/// </summary>
public class NameEntryScreen : MonoBehaviour
{
    /// <summary>
    /// Source of the name; its events drive the whole flow and its text is read on each update and
    /// on submit.
    /// </summary>
    [SerializeField] private TMP_InputField _inputField;
    /// <summary>
    /// Enabled only while the field holds non-whitespace text, and disabled again once a name is
    /// submitted.
    /// </summary>
    [SerializeField] private Button _submitBtn;
    /// <summary>
    /// Optional callback run on each accepted submit, before the story variable is set and the
    /// story continues. It holds at most one action, because SetOnSubmitAction replaces any earlier
    /// one.
    /// </summary>
    private Action onSubmit;

    /// <summary>
    /// Each value is cast to int and used directly as a story choice index, so the story's choices
    /// at this point must follow this order.
    /// </summary>
    private enum InputResponse
    {
        /// <summary>
        /// Index 0, the default when neither check flags the name.
        /// </summary>
        ValidName = 0,
        /// <summary>
        /// Index 1. It is set last in OnNameSubmit, so it overrides ExistingCharacter when a name
        /// matches both checks.
        /// </summary>
        Inappropriate = 1,
        /// <summary>
        /// Index 2, chosen when the lowered, space-free name equals an entry in existingCharacters.
        /// </summary>
        ExistingCharacter = 2
    }

    /// <summary>
    /// Reserved names, compared with Contains as whole-string exact matches, so entries must be
    /// lowercase and space-free to match. An entry that contains a space can never equal the input,
    /// because spaces are stripped before the lookup. Accented letters are kept by ToLower, so
    /// accented and plain spellings need separate entries.
    /// </summary>
    string[] existingCharacters = {
        "sonic",
        "knuckles",
        "tails",
        "eggman",
        "vector",
        "espio",
        "omega",
        "orbot",
        "cubot",
        "metal sonic",
        "métalsonic",
        "metalsonic",
        "rouge",
        "shadow",
        "chefdebord",
        "amy",
        "blaze",
        "flicky"
    };
    
    /// <summary>
    /// The lambdas discard the event's string argument, because both handlers read _inputField.text
    /// directly.
    /// </summary>
    private void OnEnable()
    {
        // Pressing Enter in the field submits the name in the same way as clicking the button.
        _inputField.onSubmit.AddListener(_ => OnNameSubmit());
        // Re-evaluates the button's state after every keystroke.
        _inputField.onValueChanged.AddListener(_ => OnInputUpdate());
        // Both submit paths reach OnNameSubmit, so its blank check and control locking apply to
        // each of them.
        _submitBtn.onClick.AddListener(() => OnNameSubmit());
    }

    /// <summary>
    /// RemoveAllListeners clears every listener on these three events, not only the ones added in
    /// OnEnable. It also affects any listeners wired in the Inspector or by other scripts.
    /// </summary>
    private void OnDisable()
    {
        // Because these clear all listeners, the next OnEnable starts from empty and the handlers
        // are not added twice after a disable and re-enable cycle.
        _inputField.onSubmit.RemoveAllListeners();
        _inputField.onValueChanged.RemoveAllListeners();
        _submitBtn.onClick.RemoveAllListeners();
    }
    
    /// <summary>
    /// Runs once, after the first OnEnable, so the listeners are already in place when Focus
    /// triggers OnInputUpdate.
    /// </summary>
    private void Start()
    {
        // An empty field means OnInputUpdate, called by Focus below, leaves the button disabled.
        _inputField.text = "";
        _submitBtn.interactable = false;
        // Focus sets this back to true straight away, so on start the field ends up interactable
        // and focused.
        _inputField.interactable = false;
        Focus();
    }

    /// <summary>
    /// Public so that other code can return control to the player. OnNameSubmit leaves both
    /// controls locked, and this is the method here that makes the field interactable again.
    /// </summary>
    public void Focus()
    {
        // Must come before Select and ActivateInputField, since a non-interactable field would not
        // take focus.
        _inputField.interactable = true;
        _inputField.Select();
        _inputField.ActivateInputField();
        // Places the caret at the end of any existing text. The true argument is the shift flag,
        // which extends a selection to that point.
        _inputField.MoveTextEnd(true);
        // Syncs the button with the current text. After a blank submit this keeps the button
        // disabled.
        OnInputUpdate();
    }

    /// <summary>
    /// Replaces rather than adds, so only the last action set is run on submit; passing null
    /// disables the callback.
    /// </summary>
    public void SetOnSubmitAction(Action actionIn)
    {
        onSubmit = actionIn;
    }
    
    
    //For now it only changes if the player can press submit
    public void OnInputUpdate()
    {
        // IsNullOrWhiteSpace treats text of only spaces, tabs or newlines as empty. For example, "
        // " leaves the button off, while " a " turns it on.
        _submitBtn.interactable = !String.IsNullOrWhiteSpace(_inputField.text);
    }
    
    /// <summary>
    /// Called by both the field's submit event and the button, and also public. It needs
    /// StoryManager.Instance to exist when a non-blank name is submitted.
    /// </summary>
    public void OnNameSubmit()
    {
        // Guards the Enter-key path, which can fire even while the button is disabled.
        if (String.IsNullOrWhiteSpace(_inputField.text))
        {
            // Returns focus to the field so the player can keep typing, without locking any
            // controls.
            Focus();
            return;
        }
        // Locking both controls before the story advances blocks a second submit. They stay locked
        // until Focus is called again.
        _submitBtn.interactable = false;
        _inputField.interactable = false;

        // Stays ValidName unless one of the checks below changes it.
        InputResponse response = InputResponse.ValidName;
        
        //Check for unique names
        // Both checks use this lowered, space-free copy. The stored name keeps the player's
        // original casing and inner spaces. For example, "Big Al" is checked as "bigal" but stored
        // as "Big Al".
        string nameLowered = _inputField.text.ToLower().Replace(" ", "");

        
        // Exact, case-sensitive array lookup on the already lowered text. A name that only
        // contains a reserved name, with extra letters, passes this check.
        if (existingCharacters.Contains(nameLowered))
        {
            response = InputResponse.ExistingCharacter;
        }

        //Check if name is apropriate
        if (IsInappropriate(nameLowered))
        {
            // Assigned after the reserved-name check, so this rating wins when both checks match.
            response = InputResponse.Inappropriate;
        }
        // Runs before the story is updated, so the callback sees the story in its state from
        // before the submit.
        onSubmit?.Invoke();
        
        // Trim(' ') removes only leading and trailing space characters, so other whitespace at the
        // ends is kept. Inner spaces and the original casing are kept, as in "  Big Al " stored as
        // "Big Al".
        StoryManager.Instance.SetVariable("PLAYER_NAME", _inputField.text.Trim(' '));   
        // The enum's numeric value picks the branch: 0 for valid, 1 for inappropriate, 2 for an
        // existing character.
        StoryManager.Instance.story.ChooseChoiceIndex((int)response);
        // Moves the story on after the choice, so the variable set above is already visible to the
        // chosen branch.
        StoryManager.Instance.Continue();
    }

    /// <summary>
    /// Returns true when any alternative in the combined pattern matches the name. It is called
    /// with input that is already lowercase, and the match has no IgnoreCase option, so entries
    /// with capital letters cannot match. All five pattern strings are rebuilt on every call.
    /// </summary>
    private bool IsInappropriate(string text)
    {
        // Character classes such as [s\$], [e3], [t\+] and [li] each accept one letter or a
        // look-alike symbol, and (c|k|ck|q) or (ph|f) accept spelling variants. The line breaks
        // inside this verbatim string are ignored, because the match uses IgnorePatternWhitespace.
        string letterPattern = @"(^a[s\$][s\$]$)|
(a[s\$][s\$]ho[li][e3][s\$]?)|
(ba[s\$][t\+]ard )|
(b[e3]a[s\$][t\+]ia?[li](i[t\+]y)?)|
(b[e3]a[s\$][t\+]i[li]i[t\+]y)|
(b[e3][s\$][t\+]ia[li](i[t\+]y)?)|
(bi[t\+]ch[s\$]?)|
(bi[t\+]ch[e3]r[s\$]?)|
(bi[t\+]ch[e3][s\$])|
(bi[t\+]ching?)|
(b[li]owjob[s\$]?)|
(cli[t\+])|
(^(c|k|ck|q)o(c|k|ck|q)[s\$]?$)|
((c|k|ck|q)o(c|k|ck|q)[s\$]u)|
((c|k|ck|q)o(c|k|ck|q)[s\$]u(c|k|ck|q)[e3]d )|
((c|k|ck|q)o(c|k|ck|q)[s\$]u(c|k|ck|q)[e3]r)|
((c|k|ck|q)o(c|k|ck|q)[s\$]u(c|k|ck|q)ing)|
((c|k|ck|q)o(c|k|ck|q)[s\$]u(c|k|ck|q)[s\$])|
(^cum[s\$]?$)|
(cumm??[e3]r)|
(cumm?ingcock)|
((c|k|ck|q)um[s\$]ho[t\+])|
((c|k|ck|q)uni[li]ingu[s\$])|
((c|k|ck|q)uni[li][li]ingu[s\$])|
((c|k|ck|q)unni[li]ingu[s\$])|
((c|k|ck|q)un[t\+][s\$]?)|
((c|k|ck|q)un[t\+][li]i(c|k|ck|q))|
((c|k|ck|q)un[t\+][li]i(c|k|ck|q)[e3]r)|
((c|k|ck|q)un[t\+][li]i(c|k|ck|q)ing)|
(cyb[e3]r(ph|f)u(c|k|ck|q))|
(damn)|
(dick)|
(di[li]do)|
(di[li]do[s\$])|
(din(c|k|ck|q))|
(din(c|k|ck|q)[s\$])|
([e3]jacu[li])|
((ph|f)ag[s\$]?)|
((ph|f)agging)|
((ph|f)agg?o[t\+][s\$]?)|
((ph|f)agg[s\$])|
((ph|f)[e3]ll?a[t\+]io)|
((ph|f)u(c|k|ck|q))|
((ph|f)u(c|k|ck|q)[s\$]?)|
(gangbang[s\$]?)|
(gangbang[e3]d)|
(^gay$)|
(hom?mo)|
(horny)|
(ja(c|k|ck|q)\-?o(ph|f)(ph|f)?)|
(j[e3]rk\-?o(ph|f)(ph|f)?)|
(ji[s\$z][s\$z]?m?)|
([ck]ondum[s\$]?)|
(mast(e|ur)b(8|ait|ate))|
(nigg?[e3]r[s\$]?)|
(orga[s\$]im[s\$]?)|
(orga[s\$]m[s\$]?)|
(p[e3]nn?i[s\$])|
(pi[s\$][s\$])|
(pi[s\$][s\$]o(ph|f)(ph|f) )|
(porn)|
(porno[s\$]?)|
(pornography)|
(prick[s\$]?)|
(pu[s\$][s\$]i[e3][s\$])|
(pu[s\$][s\$]y[s\$]?)|
([s\$][e3]x)|
([s\$]hi[t\+][s\$]?)|
([s\$]lu[t\+][s\$]?)|
([s\$]mu[t\+][s\$]?)|
([s\$]punk[s\$]?)|
([t\+]wa[t\+][s\$]?)|
(mulatto)|
(quadroon)|
(octaroon)|
(oriental)|
(bukakke)|
(holocaust)|
(redskin)|
(skinhead)|
(squaw)";

    // Alternatives are joined by |. ^ and $ anchor to the whole name, because the match has no
    // Multiline option. An entry such as ^hell$ matches only that exact name, while entries
    // without anchors match anywhere inside the name.
    string asciiPattern = @"(2g1c)|(4r5e)|(5h1t)|(5hit)|(8===D)|(8==D)|(8=D)|(^a\$\$$)|(a\$\$hole)|(a_s_s)|(a55hole)|(acrotomophilia)|(aeolus)|(ahole)|(alabama hot pocket)|(alaskan pipeline)|(^anal$)|(anal impaler)|(anal leakage)|(analprobe)|(anilingus)|(angrydragon)|(angry dragon)|(^anus$)|(apeshit)|(ar5e)|(^arian$)|(arrse)|(arse)|(arses)|(arsehole)|(aryan)|(^ass$)|(ass fuck)|(ass hole)|(assbag)|(assbandit)|(assbang)|(assbanged)|(assbanger)|(assbangs)|(assbite)|(assclown)|(asscock)|(asscracker)|(asses)|(assface)|(assfaces)|(assfuck)|(assfucker)|(ass-fucker)|(assfukka)|(assgoblin)|(asshat)|(ass-hat)|(asshead)|(asshole)|(assholes)|(asshopper)|(ass-jabber)|(assjacker)|(asslick)|(asslicker)|(assmaster)|(assmonkey)|(assmucus)|(assmunch)|(assmuncher)|(assnigger)|(asspirate)|(ass-pirate)|(assshit)|(assshole)|(asssucker)|(asswad)|(asswhole)|(asswipe)|(asswipes)|(auto erotic)|(autoerotic)|(axwound)|(axewound)|(axe wound)|(azazel)";
    // Spaces written inside entries are ignored under IgnorePatternWhitespace, so a two-word entry
    // matches its words joined together. This fits the input, which has all whitespace removed
    // before matching.
    string numbersPattern = @"(b!tch)|(b17ch)|(babeland)|(baby batter)|(baby juice)|(ball gag)|(ball gravy)|(ball kicking)|(ball licking)|(ball sack)|(ball sucking)|(ballbag)|(balls)|(ballsack)|(bampot)|(bang (one's) box)|(bangbros)|(bareback)|(barely legal)|(barenaked)|(bastard)|(bastardo)|(bastards)|(bastinado)|(batty boy)|(bawdy)|(bbw)|(bdsm)|(beaner)|(beaners)|(beardedclam)|(beastial)|(beastiality)|(beatch)|(beaver)|(beaver cleaver)
|(beaver lips)|(beef curtain)|(beef curtains)|(beeyotch)|(bellend)|(bender)|(beotch)|(bescumber)|(bestial)|(bestiality)|(bi+ch)|(biatch)|(big black)|(big breasts)|(big knockers)|(big tits)|(bigtits)|(bimbo)|(bimbos)|(bint)|(birdlock)|(bitch)|(bitch tit)|(bitchass)|(bitched)|(bitcher)|(bitchers)|(bitches)|(bitchin)|(bitching)|(bitchtits)|(bitchy)|(black cock)|(blonde action)|(blonde on blonde action)|(bloodclaat)|(bloody)|(bloody hell)|(blow job)|(blow me)|(blow mud)|(blow your load)|(blowjob)|(blowjobs)|(blue waffle)|(blumpkin)|(bodily)|(boink)|(boiolas)|(bollock)|(bollocks)|(bollok)|(bollox)|(bondage)|(boned)|(boner)|(boners)|(^bong$)|(^boob$)|(boobies)|(boobs)|(booby)|(booger)|(bookie)|(boong)|(booobs)|(boooobs)|(booooobs)|(booooooobs)|(bootee)|(bootie)|(booty)|(booty call)|(booze)|(boozer)|(boozy)|(bosom)|(bosomy)|(breasts)|(breeder)|(brotherfucker)|(brown showers)|(brunette action)|(buceta)|(bugger)|(bukkake)|(bull shit)|(bulldyke)|(bullet vibe)|(bullshit)|(bullshits)|(bullshitted)|(bullturds)|(^bum$)|(bum boy)|(bumblefuck)|(bumclat)|(bummer)|(buncombe)|(bung)|(bung hole)|(bunghole)|(bunny fucker)|(bust a load)|(busty)|(butt)|(butt fuck)|(butt plug)|(buttcheeks)|(buttfuck)|(buttfucka)|(buttfucker)|(butthole)|(buttmuch)|(buttmunch)|(butt-pirate)|(buttplug)";
    // Dots in these entries are regex wildcards that match any single character, not literal
    // periods. The line breaks followed by | start further alternatives.
    string numbersPattern2 = @"(c.o.c.k.)|(c.u.n.t)|(^caca$)|(cacafuego)|(cahone)|(camel toe)|(cameltoe)|(camgirl)|(camslut)|(camwhore)|(carpet muncher)|(carpetmuncher)|(cawk)|(cervix)|(chesticle)|(chi-chi man)|(chick with a dick)|(child-fucker)|(chinc)|(chincs)|(chink)|(chinky)|(choad)|(choade)|(choc ice)
|(chocolate rosebuds)|(chode)|(chodes)|(chota bags)|(^cipa$)|(circlejerk)|(cleveland steamer)|(climax)|(clit)|(clit licker)|(clitface)|(clitfuck)|(clitoris)|(clits)|(clitty)|(clitty litter)|(clover clamps)|(clunge)|(clusterfuck)|(cnut)|(cocain)|(cocaine)|(coccydynia)|(cock)|(c-o-c-k)|(cock pocket)|(cock snot)|(cock sucker)|(cockass)|(cockbite)|(cockblock)|(cockburger)|(cockeye)|(cockface)|(cockfucker)|(cockhead)|(cockholster)|(cockjockey)|(cockknocker)|(cockknoker)|(cocklump)|(cockmaster)|(cockmongler)|(cockmongruel)|(cockmonkey)|(cockmunch)|(cockmuncher)|(cocknose)|(cocknugget)|(cocks)|(cockshit)|(cocksmith)
|(cocksmoke)|(cocksmoker)|(cocksniffer)|(cocksuck)|(cocksucked)|(cocksucker)|(cock-sucker)|(cocksuckers)|(cocksucking)|(cocksucks)|(cocksuka)|(cocksukka)|(cockwaffle)|(coffin dodger)|(coital)|(cok)|(cokmuncher)|(coksucka)|(commie)|(condom)|(coochie)|(coochy)|(^coon$)|(coonnass)|(coons)|(cooter)|(cop some wood)|(coprolagnia)|(coprophilia)|(corksucker)|(cornhole)|(corp whore)|(corpulent)|(^cox$)|(crack)|(cracker)|(crackwhore)|(^crap$)|(crappy)|(creampie)|(cretin)|(crikey)|(cripple)|(crotte)|(^cum$)|(cum chugger)|(cum dumpster)|(cum freak)|(cum guzzler)|(cumbubble)|(cumdump)|(cumdumpster)|(cumguzzler)|(cumjockey)|(cummer)|(cummin)|(cumming)|(cums)|(cumshot)|(cumshots)|(cumslut)|(cumstain)|(cumtart)|(cunilingus)|(cunillingus)|(cunnie)|(cunnilingus)|(cunny)|(cunt)|(c-u-n-t)|(cunt hair)|(cuntass)|(cuntbag)|(cuntface)|(cunthole)|(cunthunter)|(cuntlick)|(cuntlicker)|(cuntrag)|(cunts)|(cuntsicle)|(cuntslut)|(cunt-struck)|(^cus$)|(cut rope)|(cyalis)|(cyberfuc)|(cyberfuck)|(cyberfucked)|(cyberfucker)|(cyberfucking)|(dago)|(dagos)|(dammit)|(damned)
|(damnit)|(darkie)|(darn)|(date rape)|(daterape)|(dawgie-style)|(deep throat)|(deepthroat)|(deggo)|(dendrophilia)|(^dick$)|(dick head)|(dick hole)|(dick shy)|(dickbag)|(dickbeaters)|(dickdipper)|(dickface)|(dickflipper)|(dickfuck)|(dickfucker)|(dickhead)|(dickheads)|(dickhole)|(dickish)|(dick-ish)|(dickjuice)|(dickmilk)|(dickmonger)|(dickripper)|(dicks)|(dicksipper)|(dickslap)|(dick-sneeze)|(dicksucker)|(dicksucking)|(dicktickler)|(dickwad)|(dickweasel)|(dickweed)|(dickwhipper)|(dickwod)|(dickzipper)|(diddle)|(dike)|(dildo)|(dildos)|(diligaf)|(dillweed)|(dimwit)|(dingle)|(dingleberries)|(dingleberry)|(dink)|(dinks)|(dipship)|(dirsa)|(dirty)|(dirty pillows)|(dirty sanchez)|(^div$)|(dlck)|(dog style)|(dog-fucker)|(doggie style)|(doggiestyle)
|(doggie-style)|(doggin)|(dogging)|(doggy style)|(doggystyle)|(doggy-style)|(dolcett)|(domination)|(dominatrix)|(dommes)|(dong)|(donkey punch)|(donkeypunch)|(donkeyribber)|(doochbag)|(doofus)|(dookie)|(doosh)|(dopey)|(double dong)|(double penetration)|(doublelift)|(douchebag)|(douchebags)|(douche-fag)|(douchewaffle)|(douchey)|(dp action)|(drunk)|(dry hump)|(dumass)|(dumb ass)|(dumbass)|(dumbasses)|(dumbcunt)|(dumbfuck)|(dumbshit)|(dummy)|(dumshit)|(dvda)|(dyke)|(dykes)|(eat a dick)|(eat hair pie)|(eat my ass)|(ecchi)|(ejaculate)|(ejaculated)
|(ejaculates)|(ejaculating)|(ejaculatings)|(ejaculation)|(ejakulate)|(erect)|(erection)|(erotic)|(erotism)|(escort)|(essohbee)|(eunuch)|(extacy)|(extasy)|(f u c k)|(f u c k e r)|(f.u.c.k)|(f_u_c_k)|(f4nny)|(facial)|(fack)|(^fag$)|(fagbag)|(fagfucker)|(fagg)|(fagged)|(fagging)|(faggit)|(faggitt)|(faggot)|(faggotcock)
|(faggots)|(faggs)|(fagot)|(fagots)|(fags)|(fagtard)|(faig)|(faigt)|(fanny)|(fannybandit)|(fannyflaps)|(fannyfucker)|(fanyy)|(fart)|(fartknocker)|(fatass)|(fcuk)|(fcuker)|(fcuking)|(fecal)|(feck)|(fecker)|(feist)|(felch)|(felcher)|(felching)|(fellate)|(fellatio)|(feltch)|(feltcher)|(female squirting)|(femdom)|(fenian)
|(figging)|(fingerbang)|(fingerfuck)|(fingerfucked)|(fingerfucker)|(fingerfuckers)|(fingerfucking)|(fingerfucks)|(fingering)|(fist fuck)|(fisted)|(fistfuck)|(fistfucked)|(fistfucker)|(fistfuckers)|(fistfuckings)|(fistfucks)|(fisting)|(fisty)|(flamer)|(flange)|(flaps)|(fleshflute)|(flog the log)|(floozy)|(foad)|(foah)|(fondle)|(foobar)|(fook)|(fooker)|(foot fetish)|(footjob)|(foreskin)|(freex)|(frenchify)|(frigg)|(frigga)|(frotting)|(fubar)|(fuc)|(fuck)|(f-u-c-k)|(fuck buttons)|(fuck hole)|(fuck off)|(fuck puppet)|(fuck trophy)|(fuck yo mama)|(fuck you)|(fucka)|(fuckass)|(fuck-ass)|(fuckbag)|(fuck bag)|(fuck-bitch)|(fuckboy)|(fuckbrain)|(fuckbutt)|(fuckbutter)|(fucked)|(fuckedup)|(fucked up)|(fucker)|(fuckers)|(fuckersucker)|(fuckface)|(fuckhead)|(fuckheads)|(fuckhole)|(fuckin)|(fucking)|(fuckings)|(fuckme)|(fuck me)|(fuckmeat)|(fucknugget)|(fucknut)|(fucknutt)|(fuckoff)|(fucks)|(fuckstick)|(fucktard)|(fuck-tard)|(fucktards)|(fucktart)|(fucktoy)
|(fucktwat)|(fuckup)|(fuckwad)|(fuckwhit)|(fuckwit)|(fuckwitt)|(fudge packer)|(fudgepacker)|(fudge-packer)|(^fuk$)|(fuker)|(fukker)|(fukkers)|(fukkin)|(fuks)|(fukwhit)|(fukwit)|(futanari)|(fux)|(fvck)|(fxck)|(gang bang)|(gangbang)|(gang-bang)|(gangbanged)|(gangbangs)|(ganja)|(gash)|(gassy ass)|(gay sex)|(gayass)|(gaybob)|(gaydo)|(gayfuck)|(gayfuckist)|(gaylord)|(gays)|(gaysex)|(gaytard)|(gaywad)|(gender bender)|(genitals)|(^gey$)|(gfy)|(ghay)|(ghey)|(giant cock)|(gigolo)|(ginger)|(gippo)|(girl on)|(girl on top)|(girls gone wild)|(glans)|(goatcx)|(goatse)|(god damn)|(godamn)|(godamnit)|(goddam)|(god-dam)|(goddammit)|(goddamn)|(goddamned)|(god-damned)|(goddamnit)|(godsdamn)|(gokkun)|(golden shower)|(goldenshower)|(golliwog)|(gonad)|(gonads)|(goo girl)|(gooch)|(goodpoop)|(gook)|(gooks)|(goregasm)|(gringo)|(grope)|(group sex)|(gspot)|(g-spot)|(gtfo)|(guido)|(guro)|(ham flap)|(hand job)|(handjob)|(hard core)|(hard on)|(hardcore)|(hardcoresex)|(hebe)|(heeb)|(^hell$)|(hemp)|(hentai)|(heroin)|(^herp$)|(herpes)|(herpy)|(heshe)|(he-she)
|(hircismus)|(hitler)|(^hiv$)|(hoar)|(hoare)|(hobag)|(^hoe$)|(^hoer$)|(holy shit)|(homey)|(homo)|(homodumbshit)|(homoerotic)|(homoey)|(honkey)|(honky)|(hooch)|(hookah)|(hooker)|(hoor)|(hootch)|(hooter)|(hooters)|(hore)|(horniest)|(horny)|(hot carl)|(hot chick)|(hotsex)|(how to kill)|(how to murdep)|(how to murder)|(huge fat)|(hump)|(humped)|(humping)|(^hun$)|(hussy)|(hymen)|(iap)|(iberian slap)|(inbred)|(incest)|(injun)|(intercourse)|(jack off)|(jackass)|(jackasses)|(jackhole)|(jackoff)|(jack-off)|(jaggi)|(jagoff)|(jail bait)|(jailbait)|(jelly donut)|(jerk)|(jerk off)|(jerkass)|(jerked)|(jerkoff)|(jerk-off)|(jigaboo)|(jiggaboo)|(jiggerboo)|(jism)|(jiz)|(jizm)|(jizz)|(jizzed)|(jock)|(juggs)|(jungle bunny)|(junglebunny)|(junkie)|(junky)|(kafir)|(kawk)|(kike)|(kikes)|(kinbaku)|(kinkster)|(kinky)|(klan)|(knob)|(knob end)|(knobbing)|(knobead)|(knobed)|(knobend)|(knobhead)|(knobjocky)|(knobjokey)|(kock)|(kondum)|(kondums)|(kooch)|(kooches)|(kootch)|(kraut)|(^kum$)|(kummer)|(kumming)|(kums)|(kunilingus)|(kunja)|(kunt)|(kwif)|(kyke)|(l3i+ch)|(l3itch)|(labia)|(lameass)|(lardass)|(leather restraint)|(leather straight jacket)|(^lech$)|(lemon party)|(leper)|(lesbian)|(lesbians)|(lesbo)|(lesbos)|(lez)|(lezzalesbo)|(lezzie)|(lmao)|(lmfao)|(loins)|(lolita)|(looney)|(lovemaking)|(^lube$)|(^lust$)|(lusting)|(lusty)|(m45terbate)|(ma5terb8)|(ma5terbate)|(mafugly)|(make me come)|(male squirting)|(mams)|(masochist)|(massa)|(masterb8)|(masterbat*)|(masterbat3)|(masterbate)|(master-bate)|(masterbating)|(masterbation)|(masterbations)|(masturbate)|(masturbating)|(masturbation)|(mcfagget)|(menage a trois)|(menses)|(m-fucking)|(microphallus)|(middle finger)|(midget)|(milf)|(^minge$)|(^minger$)|(missionary position)|(mofo)|(mo-fo)|(^mong$)|(moo moo foo foo)|(moolie)|(moron)|(mothafuck)|(mothafucka)|(mothafuckas)|(mothafuckaz)|(mothafucked)|(mothafucker)|(mothafuckers)|(mothafuckin)|(mothafucking)|(mothafuckings)|(mothafucks)
|(mother fucker)|(motherfuck)|(motherfucka)|(motherfucked)|(motherfucker)|(motherfuckers)|(motherfuckin)|(motherfucking)|(motherfuckings)|(motherfuckka)|(motherfucks)|(mound of venus)|(mr hands)|(muff)|(muff diver)|(muff puff)|(muffdiver)|(muffdiving)|(munging)|(munter)|(murder)|(mutha)|(muthafecker)|(muthafuckker)|(muther)|(mutherfucker)|(naked)|(nambla)|(napalm)|(nappy)|(nawashi)|(nazi)|(nazism)|(need the dick)|(negro)|(neonazi)|(nig nog)
|(nigaboo)|(nigg3r)|(nigg4h)|(nigga)|(niggah)|(niggas)|(niggaz)|(nigger)|(niggers)|(niggle)|(niglet)|(nig-nog)|(nimphomania)|(nimrod)|(ninny)|(ninnyhammer)|(nipple)|(nipples)|(^nob$)|(nob jokey)|(nobhead)|(nobjocky)|(nobjokey)|(nonce)|(nsfw images)|(^nude$)|(nudity)|(numbnuts)|(nut butter)|(nut sack)|(nutsack)|(nutter)|(nympho)|(nymphomania)|(octopussy)|(old bag)|(omorashi)|(one cup two girls)|(1 cup 2 girls)|(one cup 2 girls)|(1 cup two girls)|(one guy one jar)|(1 guy one jar)|(one guy 1 jar)|(opiate)|(opium)|(orally)|(^organ$)|(orgasim)|(orgasims)|(orgasm)|(orgasmic)|(orgasms)|(orgies)|(orgy)|(ovary)|(ovum)|(ovums)|(p.u.s.s.y.)|(p.u.s.s.y)|(paedophile)|(paki)|(panooch)|(pansy)|(pantie)|(panties)|(panty)|(pecker)|(peckerhead)|(pedo)|(pedobear)|(pedophile)|(pedophilia)|(pedophiliac)|(pee)|(peepee)
|(pegging)|(penetrate)|(penetration)|(penial)|(penile)|(penis)|(penisbanger)|(penisfucker)|(penispuffer)|(perversion)|(phallic)|(phone sex)|(phonesex)|(phuck)|(phuk)|(phuked)|(phuking)|(phukked)|(phukking)|(phuks)|(phuq)|(piece of shit)|(pigfucker)|(pikey)|(pillowbiter)|(pimp)|(pimpis)|(pinko)|(^piss$)|(piss off)|(piss pig)|(pissed)|(pissed off)|(pisser)|(pissers)|(pisses)|(pissflaps)|(piss flaps)|(pissin)|(pissing)|(pissoff)|(piss-off)|(pisspig)|(playboy)|(pleasure chest)|(polack)|(pole smoker)|(polesmoker)|(pollock)|(ponyplay)|(poof)|(poon)|(poonani)|(poonany)|(poontang)|(^poop$)|(poop chute)|(poopchute)|(Poopuncher)|(porch monkey)|(porchmonkey)|(porn)|(porno)|(pornography)|(pornos)|(potty)|(prick)
|(pricks)|(prickteaser)|(prig)|(prince albert piercing)|(prod)|(pron)|(prone bone)|(pronebone)|(prone-bone)|(prostitute)|(^prude$)|(pthc)|(^pube$)|(^pubes$)|(pubic)|(pubis)|(punani)|(punanny)|(punany)|(punkass)|(punky)|(punta)|(puss)|(pusse)|(pussi)|(pussies)|(pussy)|(pussy fart)|(pussy palace)|(pussylicking)|(pussypounder)|(pussys)|(pust)|(puto)|(queaf)|(queef)|(queer)|(queerbait)|(queerhole)|(queero)|(queers)|(quicky)|(^quim$)|(^racy$)|(raghead)|(raging boner)|(rape)|(raped)|(raper)|(rapey)|(raping)|(rapist)|(raunch)|(rectal)|(rectum)|(rectus)|(reefer)|(reetard)|(reich)|(renob)|(^retard$)|(retarded)|(reverse cowgirl)|(revue)|(rimjaw)|(rimjob)|(rimming)|(ritard)|(rosy palm)|(rosy palm and her 5 sisters)|(rtard)|(r-tard)|(rubbish)|(^rum$)|(rump)|(rumprammer)|(ruski)|(rusty trombone)|(s&m)|(s.h.i.t.)|(s.o.b.)|(s_h_i_t)|(sadism)|(sadist)|(sambo)|(sand nigger)|(sandbar)|(Sandler)|(sandnigger)|(sanger)|(santorum)|(sausage queen)|(scag)|(scantily)|(scat)|(schizo)|(schlong)|(scissoring)|(screw)|(screwed)|(screwing)|(scroat)|(scrog)|(scrot)|(scrote)|(scrotum)|(scrud)|(scum)|(seaman)|(seduce)|(seks)|(semen)|(^sex$)|(sexo)|(sexual)|(sexy)|(sh!+)|(sh!t)|(shag)|(shagger)|(shaggin)|(shagging)|(shamedame)|(shaved beaver)|(shaved pussy)|(shemale)|(shibari)
|(shirt lifter)|(shit)|(s-h-i-t)|(shit ass)|(shit fucker)|(shitass)|(shitbag)|(shitbagger)|(shitblimp)|(shitbrains)|(shitbreath)|(shitcanned)|(shitcunt)|(shitdick)|(shite)|(shiteater)|(shited)|(shitey)|(shitface)|(shitfaced)|(shitfuck)|(shitfull)|(shithead)|(shitheads)|(shithole)|(shithouse)|(shiting)|(shitings)|(shits)|(shitspitter)|(shitstain)|(shitt)|(shitted)|(shitter)|(shitters)|(shittier)|(shittiest)|(shitting)|(shittings)|(shitty)|(shiz)|(shiznit)|(shrimping)|(sissy)|(skag)|(skank)|(skeet)|(skullfuck)|(^slag$)|(slanteye)|(sleaze)|(sleazy)|(slope)|(slut)|(slut bucket)
|(slutbag)|(slutdumper)|(slutkiss)|(sluts)|(smartass)|(smartasses)|(^smeg$)|(smegma)|(smut)|(smutty)|(snatch)|(sniper)|(snowballing)|(snuff)|(s-o-b)|(sod off)|(sodom)|(sodomize)|(sodomy)|(son of a bitch)|(son of a motherless goat)|(son of a whore)|(son-of-a-bitch)|(souse)|(soused)|(sperm)
|(^spic$)|(spick)|(^spik$)|(spiks)|(splooge)|(splooge moose)|(spooge)|(spook)|(spread legs)|(spunk)|(stfu)|(stiffy)|(stoned)|(strap on)|(strapon)|(strappado)|(strip)|(strip club)|(stroke)|(stupid)|(style doggy)|(suck)|(suckass)|(sucked)|(sucking)|(sucks)|(suicide girls)|(sultry women)|(sumofabiatch)|(swastikav)|(swinger)|(taig)|(tainted love)|(taking the piss)|(tampon)|(taste my)|(tawdry)|(tea bagging)|(teabagging)|(teat)
|(teets)|(teez)|(teste)|(testee)|(testes)|(testical)|(testicle)|(testis)|(threesome)|(throating)|(thrust)|(thug)|(thundercunt)|(thunder cunt)|(tied up)|(tight white)|(tinkle)|(^tit$)|(tit wank)|(titfuck)|(tities)|(tits)|(titt)|(tittie5)|(tittiefucker)|(titties)|(titty)|(tittyfuck)|(tittyfucker)|(tittywank)|(titwank)|(toke)|(tongue in a)|(toots)|(topless)|(tosser)|(towelhead)|(tramp)|(tranny)|(trashy)|(tribadism)|(trumped)|(tub girl)|(tubgirl)|(turd)|(tush)|(tushy)|(tw4t)|(twat)|(twathead)|(twatlips)|(twats)|(twatty)|(twatting)|(twatwaffle)|(twink)|(twinkie)|(two fingers)|(two fingers with tongue)|(two girls 1 cup)|(two girls one cup)|(twunt)|(twunter)|(ugly)|(unclefucker)|(undies)|(undressing)|(unwed)|(upskirt)|(urethra play)|(urinal)|(urine)|(urophilia)|(uterus)|(v14gra)|(^vag$)|(vagina)|(vajayjay)|(va-j-j)|(valium)|(venus mound)|(veqtable)|(viagra)|(vibrator)|(violet wand)|(virgin)|(vixen)|(vjayjay)|(vodka)|(vorarephilia)|(voyeur)|(vulva)|(wank)|(wanker)|(wankjob)|(wanky)|(wazoo)|(wedgie)|(weed)|(weenie)|(weewee)|(weiner)|(weirdo)|(wench)|(wet dream)|(wetback)|(white power)|(whoar)|(whoralicious)|(whore)|(whorealicious)|(whorebag)|(whored)|(whoreface)|(whorehopper)|(whorehouse)|(whores)|(whoring)|(wigger)|(willies)|(window licker)|(wiseass)|(wiseasses)|(wrapping men)|(wrinkled starfish)|(xrated)|(x-rated)|(^xx$)|(xxx)|(yaoi)|(yeasty)|(yellow showers)|(yiffy)|(yobbo)|(zibbi)|(zoophilia)";
    // Entries such as (bites?) use a trailing ? to make a plural s or a feminine e optional, and
    // [aâ] accepts an accented or a plain letter. Accented letters must appear in the input
    // exactly as written here to match.
    string frenchPattern = @"(anales?)|(anulingus)|(baises?)|(baiser)|(bander)|(bicots?)|(bicottes?)|(bimbos?)|(bites?)|(boches?)|(bonnasses?)|(bordels?)|(boucaques?)|(bougnouls?)|(brackmards?)|(branlages?)|(branler)|(branlettes?)|(branleurs?)|(branleuses?)|(^cacas?$)|(c[aâ]lices?)|(c[aâ]lisses?)|(catins?)|(chattes?)|(chiasses?)|(chier)|(chiottes?)|(chleus?)|(clitos?)|(clitoris)|(^cons?$)|(connards?)|(connasses?)|(connes?)|(conneries?)|(couilles?)|(cramouilles?)|(crisse?)|(crottes?)|(^culs?$)|(cunnilingus)|(derch)|(derches?)|(éjacule[rs]?)|(éjaculateurs?)|(emmerder)|(emmerdeurs?)|(emmerdeuses?)|(encules?)|(enculée?s?)|(enculer)|(enculeurs?)|(enfoirés?)|(enfoirées?)|(étrons?)|(fellations?)|(femmelettes?)|(fiaks?)|(^fions?$)|(fiottes?)|(foutre)|(garces?)|(gigolo)|(godemichés?)|(gogols?)|(gouines?)|(guidounes?)|(^jouir)|(levrettes?)|(^lopes?$)|(lopettes?)|(masturbations?)|(masturbe[rs]?)|(masturbée?s?)|(merdes?)|(merdeuses?)|(merdeux)|(milfs?)|(missionnaires?)|(nabots?)|(nazis?)|(nègres?)|(négresses?)|(négrillons?)|(négros?)|(niakouée?s?)|(niaquouée?s?)|(nibards?)|(nichons?)|(^nique$)|(niquer)|(nounes?)|(^ostie)|(palucher)|(pédales?)|(^pédés?$)|(pédérastes?)|(pédophiles?)|(pédophilie)|(pénis)|(pipi)|(pisse)|(pisser)|(pétasses?)|(porno)|(pornographie)|(pornographiques?)|(pouffiasses?)|(prostituées?)|(putains?)|(^putes?$)|(rectale?s?)|(rectums?)|(salopards?)|(salopes?)|(saloperies?)|(schleus?)|(sidaïques?)|(sodomies?)|(sodomiser)|(sodomises?)|(sodomites?)|(spermes?)|(suces?)|(sucer)|(suceurs?)|(suceuses?)|(tabarnak)|(tafioles?)|(tantou[sz]es?)|(tapettes?)|(tarlou[sz]es?)|(testicules?)|(teubs?)|(teubés?)|(teuchs?)|(toubabs?)|(travelos?)|(tringler)|(triques?)|(troncher)|(turlutt?es?)|(vagins?)|(verges?)|(viarge)|(viocs?)|(vulves?)|(youpine?s?)|(zigounettes?)|(zizis?)|(zobs?)|(zoophiles?)|(zoophilie)";

    
        // These replacements map common symbol and digit substitutions onto letters before
        // matching. For example, "h0t" becomes "hot". They also mean the pattern entries that
        // contain 0 or 1 can no longer match the digit itself.
        text = text.Replace("@", "a");
        // Applied in sequence, so "@0" becomes "ao" before the regex sees it.
        text = text.Replace("0", "o");
        // Only these three characters are mapped; other digits such as 3, 4 or 5 are left for the
        // pattern's own character classes.
        text = text.Replace("1", "i");
        
        // The five strings are joined with | into one alternation, so one match in any list flags
        // the name.
        var evilnessPattern = $"{letterPattern}|{asciiPattern}|{numbersPattern}|{numbersPattern2}|{frenchPattern}";
        // Char.IsWhiteSpace removes every whitespace character, including tabs, and not only the
        // spaces the caller already stripped.
        var resultString = new String(text.Where(c => !Char.IsWhiteSpace(c)).ToArray());
        // IgnorePatternWhitespace lets the multi-line pattern strings parse as one expression, and
        // ExplicitCapture makes the plain parentheses non-capturing; IsMatch only needs a yes or
        // no answer.
        if (Regex.IsMatch(resultString, evilnessPattern, RegexOptions.IgnorePatternWhitespace | RegexOptions.ExplicitCapture))
        {
            // A match anywhere in the name rates the whole name as inappropriate.
            return true;
        }
        // No alternative matched, so the caller keeps the rating it already had.
        return false;
    }
    
}
