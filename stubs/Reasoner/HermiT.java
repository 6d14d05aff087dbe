// Stand-in for the HermiT OWL reasoner (Reasoner/HermiT.jar beside the program), which cannot be
// had here. It loads each ontology given on the command line with the OWL API and prints, one line
// each, "child-class-IRI parent-class-IRI" for the direct superclasses of every named class, as
// the OWL API's structural reasoner gives them: the told hierarchy, with the named classes of
// equivalent-class intersections, not full inference. Errors go to standard error with exit 1.
import org.semanticweb.owlapi.apibinding.OWLManager;
import org.semanticweb.owlapi.model.IRI;
import org.semanticweb.owlapi.model.OWLClass;
import org.semanticweb.owlapi.model.OWLOntology;
import org.semanticweb.owlapi.model.OWLOntologyManager;
import org.semanticweb.owlapi.reasoner.OWLReasoner;
import org.semanticweb.owlapi.reasoner.structural.StructuralReasonerFactory;

public class HermiT {
    public static void main(String[] args) {
        try {
            for (String ontologyIri : args) {
                OWLOntologyManager manager = OWLManager.createOWLOntologyManager();
                OWLOntology ontology = manager.loadOntologyFromOntologyDocument(IRI.create(ontologyIri));
                OWLReasoner reasoner = new StructuralReasonerFactory().createReasoner(ontology);
                for (OWLClass child : ontology.getClassesInSignature()) {
                    reasoner.getSuperClasses(child, true).entities().forEach(parent ->
                        System.out.println(child.getIRI() + " " + parent.getIRI()));
                }
            }
        } catch (Exception e) {
            System.err.println(e.getMessage());
            System.exit(1);
        }
    }
}
